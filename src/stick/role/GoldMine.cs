/*
 * Shows one of five mine models, jinkuang_LV_1 to jinkuang_LV_5, chosen from the remaining
 * totalGold, rechecking every 2 seconds and deactivating the mine once it is empty.
 */
using UnityEngine;

namespace stick.role
{
    public class GoldMine : MonoBehaviour
    {
        const int maxGoldLevel = 5;
        const int levelInterval = 400;

        public int totalGold = 2000;

        GameObject[] arrGoldMine;
        const float updateInterval = 2f;

        float deltaTime;

        int _currLevel = 5;

        // Use this for initialization
        void Start()
        {
            arrGoldMine = new GameObject[maxGoldLevel];
            for (int i = 0; i < maxGoldLevel; i++)
            {
                arrGoldMine[i] = transform.Find(string.Format("jinkuang_LV_{0}", i + 1)).gameObject;
            }
            _currLevel = 5;
        }

        // Update is called once per frame
        void Update()
        {
            deltaTime += Time.deltaTime;
            if (deltaTime > updateInterval)
            {
                // After deactivation this tick still finishes and shows the lowest model; Update
                // then stops running.
                if (totalGold <= 0)
                {
                    totalGold = 0;
                    gameObject.SetActive(false);
                }

                deltaTime = 0f;
                // Every 400 gold is one level, clamped to 0 to 4: 2000 gives 5, clamped to 4
                // (LV_5); 850 gives 2 (LV_3).
                _currLevel = totalGold / levelInterval;
                if (_currLevel < 0)
                {
                    _currLevel = 0;
                }
                if (_currLevel > maxGoldLevel - 1)
                {
                    _currLevel = maxGoldLevel - 1;
                }

                for (int i = 0; i < maxGoldLevel; i++)
                {
                    arrGoldMine[i].SetActive(i == _currLevel);
                }
            }
        }
    }
}
