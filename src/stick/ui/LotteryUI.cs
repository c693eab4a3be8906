/*
 * Drives a prize wheel. openLottery picks one of two wheels at random, and in Normal mode it
 * enables the spin button only if the last spin stored in PlayerPrefs was on an earlier calendar
 * day. A click picks one of eight 45-degree sectors, records the spin time and wheel type, and
 * starts circleRotation, which spins the active wheel to that sector at a slowing speed. At the
 * end the sector is mapped through rewardOrder to a slot in rewardList. The prize is paid into
 * Server as a prop, as diamonds, or not at all, and is shown in a dialog that is created once and
 * reused.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Data;

using stick.dao;
using System;

namespace stick.ui
{

    public class LotteryUI : MonoBehaviour
    {
        [SerializeField]
        GameObject prefabDialog;
        GameObject instanceDialog;

        const string LotteryKey = "lotteryInfo";
        const string LotteryType = "lotteryType";
        /// <summary>
        /// One row per wheel type, with eight entries per row, mapping a stopped sector to an index
        /// into rewardList.
        /// </summary>
        int[][] rewardOrder;

        public enum WorkMode
        {
            Normal,             // 正常的抽奖
            Encourage,          // 鼓励抽奖
        }

        /// <summary>
        /// Indices below PropType.Count give that prop with the listed count. The last index is the
        /// empty prize, and any other index gives the listed number of diamonds.
        /// </summary>
        readonly int[] rewardList = new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 300, 500, 0 };
        
        [SerializeField]
        Transform[] circles;

        [SerializeField]
        Button btnReturn, btnLottery;
        WorkMode workMode = WorkMode.Normal;

        int currentType = 0;
        System.Random random;

        LotteryUI()
        {
            random = new System.Random(DateTime.UtcNow.Second);
            rewardOrder = new int[2][];
            rewardOrder[0] = new int[8] { 0, 5, 1, 6, 8, 2, 3, 4 };
            rewardOrder[1] = new int[8] { 10, 2, 0, 4, 8, 3, 1, 9 };
        }

        void Awake()
        {
            btnLottery.onClick.AddListener(onLotteryClick);
            btnReturn.onClick.AddListener(onClose);
        }

        public void openLottery(WorkMode mode)
        {
            workMode = mode;

            if (WorkMode.Normal == workMode)
            {
                string time = PlayerPrefs.GetString(LotteryKey, string.Empty);
                bool isLegal = false;
                if (time.Length > 0)
                {
                    DateTime timeDT;
                    bool success = DateTime.TryParse(time, out timeDT);
                    if (success)
                    {
                        // Only the dates are compared, so a spin at 23:50 allows another at 00:10
                        // the next day (interval 1).
                        timeDT = new DateTime(timeDT.Year, timeDT.Month, timeDT.Day);
                        DateTime currDateTime = DateTime.UtcNow;
                        currDateTime = new DateTime(currDateTime.Year, currDateTime.Month, currDateTime.Day);

                        int dayInterval = (currDateTime - timeDT).Days;
                        if (dayInterval >= 1)
                        {
                            isLegal = true;
                        }
                    }
                    else
                    {
                        brarano.Utils.Log("Error in LotteryUI.openLottery...");
                        // A stored time that cannot be parsed is treated as no limit.
                        isLegal = true;
                    }
                }
                else
                {
                    isLegal = true;
                }

                btnLottery.interactable = isLegal;
                // 选择类型
                currentType = random.NextDouble() > 0.5 ? 1 : 0;
                if (!isLegal)
                {
                    // 读取之前的抽奖类型
                    currentType = PlayerPrefs.GetInt(LotteryType, currentType);
                }
            }
            else
            {
                btnLottery.interactable = true;
                // 选择类型
                currentType = random.NextDouble() > 0.5 ? 1 : 0;
            }

            for (int i = 0; i < circles.Length; ++i)
            {
                circles[i].gameObject.SetActive(i == currentType);
                circles[i].rotation = Quaternion.identity;
            }

            gameObject.SetActive(true);
        }

        void onLotteryClick()
        {
            double number = random.NextDouble();
            // Scales the [0,1) value to a sector from 0 to 7; for example, 0.4 gives 3.2, so
            // sector 3.
            int index = (int)(number / (1.0 / 8));
            if (index > 7)
            {
                index = 7;       // 为了去除因精度引起的问题
            }

            // Saved before the animation, so closing mid-spin still counts today's spin.
            PlayerPrefs.SetString(LotteryKey, DateTime.UtcNow.ToString());
            PlayerPrefs.SetInt(LotteryType, currentType);

            // 顺时针旋转360的倍数的x度
            int circleCnt = random.Next(5, 8);
            // The target is 5 to 7 full turns plus the middle of the chosen sector. For example,
            // index 3 with 6 turns gives 22.5 + 2160 + 135 = 2317.5 degrees, clockwise because the
            // angle is applied negated.
            StartCoroutine(circleRotation(22.5f + circleCnt * 360 + index * 45, index));
        }

        IEnumerator circleRotation(float angles, int result)
        {
            btnReturn.interactable = false;
            btnLottery.interactable = false;
            // 旋转
            float currAngles = 0.0f;
            float currSpeed = 720.0f;
            while (currAngles < angles)
            {
                currAngles += currSpeed * Time.deltaTime;
                // Speed falls linearly with the angle left, from 720 degrees/s at the start to 100
                // near the end, so the wheel eases down but never stalls.
                currSpeed = 100 + (angles - currAngles) / angles * 620;
                circles[currentType].localEulerAngles = new Vector3(0, 0, -currAngles);
                yield return null;
            }

            // Snaps to the exact target, since the last frame's step usually overshoots.
            circles[currentType].localEulerAngles = new Vector3(0, 0, -angles);

            yield return new WaitForSeconds(0.8f);

            // 提示
            int index = rewardOrder[currentType][result];
            // For example, wheel 1 stopping on sector 0 gives index 10, the last entry, so the
            // empty prize. Wheel 0 stopping on sector 4 gives index 8, whose listed value is 300.
            int propCnt = rewardList[index];

            string prompt = string.Empty;
            if (0 <= index && index < (int)PropType.Count)
            {
                Server.getInstance().updateProp((PropType)index, propCnt);
                prompt = string.Format("恭喜你获得{0}道具{1}个！！！", XMLConfigure.getInstance().getPropByType((PropType)index).name, propCnt);
            }
            else if (index == rewardList.Length - 1)
            {
                prompt = "很遗憾，什么都没有抽中...";
            }
            else
            {
                Server.getInstance().updateDiamond(propCnt);
                prompt = "恭喜你获得" + propCnt + "个钻石！！！";
            }
            if (null == instanceDialog)
            {
                instanceDialog = Instantiate(prefabDialog, this.transform);
            }
            instanceDialog.GetComponent<DialogNormal>().showDialog(prompt, false);
            // The spin button stays disabled here; only openLottery enables it again.
            btnReturn.interactable = true;
            yield return null;
        }

        void onClose()
        {
            gameObject.SetActive(false);
        }
    }

}
