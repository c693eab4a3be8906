/*
 * Shows one skill row in the upgrade list, with the name, the description and the level out of 3
 * as text, plus a fill bar. setInfo stores the data and refreshes the row only if the row is
 * active. Upgrade clicks go through UpgradeUI.upgradeSkill, and the local level and display are
 * raised only when that call returns true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using stick.dao;
using brarano.utils;

namespace stick.ui
{

    public class UpgradeOptionItem : MonoBehaviour
    {

        public UpgradeUI _delegate;

        public Text text_name;
        public Text text_content;

        public Image img_level;
        public Text text_level;

        RoleType role_type;

        int skill_id;

        string skill_name;
        string skill_desc;
        int skill_level;

        public void setInfo(RoleType type, int skill_id, string name, string desc, int level)
        {
            role_type = type;
            this.skill_id = skill_id;

            skill_name = name;
            skill_desc = StringUtils.formatUIStr(desc);
            skill_level = level;

            // While the object is inactive, this call stores the values but leaves the texts
            // unchanged.
            if (this.gameObject.activeSelf)
            {
                StartCoroutine(UpdateInfo());
            }
        }

        public void onBtnUpgradeClick()
        {
            if (_delegate.upgradeSkill(role_type, skill_id))
            {
                ++skill_level;
                text_level.text = string.Format("{0}/{1}", skill_level, 3);
                // For example, going from level 1 to 2 shows "2/3" and fills two thirds of the
                // bar.
                img_level.fillAmount = 1.0f / 3 * skill_level;
            }
            else
            {
                Debug.Log("upgrade failed...");
            }
        }

        IEnumerator UpdateInfo()
        {
            // Waits frame by frame until the object is active, then writes all fields once and
            // ends.
            while (true)
            {
                if (this.gameObject.activeSelf)
                {
                    text_name.text = skill_name;
                    text_content.text = skill_desc;
                    text_level.text = string.Format("{0}/{1}", skill_level, 3);
                    img_level.fillAmount = 0.333333f * skill_level;
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }
    }

}
