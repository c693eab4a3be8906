/*
 * Shows an upgrade button's state: one of seven type logos and up to three level bars. Each bar
 * fills in thirds and shows a full marker at level 3. Awake caches the children flag0 to flag6 and
 * item0 to item2, along with the starting height of each bar. setLevel uses those heights to
 * reposition the bars when fewer than three levels are given.
 */
using UnityEngine;
using UnityEngine.UI;

using stick.dao;

namespace stick.ui
{

    public class UpgradeBtnItem : MonoBehaviour
    {
        const int type_counts = 7;
        const int item_counts = 3;

        GameObject[] logos;
        ItemProgress[] items;

        class ItemProgress
        {
            public RectTransform root;
            public Transform full;
            public Image progress;
            /// <summary>
            /// Starting y of the bar, so that later shifts are measured from the prefab layout.
            /// </summary>
            public float y;
        }

        UpgradeBtnItem()
        {
            logos = new GameObject[type_counts];
            items = new ItemProgress[item_counts];
            for (int i = 0; i < items.Length; ++i)
            {
                items[i] = new ItemProgress();
            }
        }

        void Awake()
        {
            for (int i = 0; i < type_counts; ++i)
            {
                logos[i] = transform.Find("flag" + i).gameObject;
            }

            for (int i = 0; i < item_counts; i++)
            {
                items[i].root = transform.Find("item" + i).GetComponent<RectTransform>();
                items[i].full = items[i].root.Find("flag_full");
                items[i].progress = items[i].root.Find("progress").GetComponent<Image>();
                items[i].y = items[i].root.anchoredPosition.y;
            }
        }

        /// <summary>
        /// levels has 1 to 3 entries. Hidden bars are never shown again; the shifts start from the
        /// positions found in Awake, so calling this again keeps the bars in place.
        /// </summary>
        public void setLevel(int[] levels)
        {
            switch (levels.Length)
            {
                case 1:
                    {
                        // A single bar takes the second bar's current height, at x 0.
                        items[0].root.anchoredPosition = new Vector2(0, items[1].root.anchoredPosition.y);
                        items[1].root.gameObject.SetActive(false);
                        items[2].root.gameObject.SetActive(false);
                        break;
                    }
                case 2:
                    {
                        // With two bars, both move down from their starting heights, by 5 and by
                        // 17 units.
                        items[0].root.anchoredPosition = new Vector2(0, items[0].y - 5);
                        items[1].root.anchoredPosition = new Vector2(0, items[1].y - 17);
                        items[2].root.gameObject.SetActive(false);
                        break;
                    }
                case 3:
                    break;
            }

            const float parts = 3.0f;
            for (int i = 0; i < levels.Length; ++i)
            {
                // For example, level 2 fills two thirds of the bar. The full marker turns on only
                // at exactly 3, and this method never turns it off.
                items[i].progress.fillAmount = levels[i] / parts;
                if (levels[i] == parts)
                {
                    items[i].full.gameObject.SetActive(true);
                }
            }
        }

        public void setFlag(int type)
        {
            for (int i = 0; i < type_counts; ++i)
            {
                // A type outside 0 to 6 hides every logo.
                logos[i].SetActive(type == i);
            }
        }
    }

}
