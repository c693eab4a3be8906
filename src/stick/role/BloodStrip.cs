/*
 * Shows a world-space health bar with floating text popups for HP changes, blocks and gold. Values
 * set before Start only update fields; Start resolves the Canvas children and then applies the
 * stored HP and colour, after which is_loaded allows direct UI updates. Each event makes the
 * canvas visible and resets a 3-second timer, and Update hides the canvas once that timer runs
 * out. Each popup is an instance of _prefab_blood under ani_node and is destroyed 0.4 s after it
 * is created.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


namespace stick.role
{
    public class BloodStrip : MonoBehaviour
    {
        [SerializeField]
        GameObject _prefab_blood;

        /// <summary>
        /// Starts at 1 rather than 0, so the fill ratio has a nonzero divisor until setHpAmount
        /// supplies the real total.
        /// </summary>
        int hp_amount = 1;

        int hp_curr;
        Transform root;
        Text text_value;
        Image blood_value;
        Transform panel_buff;
        Transform ani_node;
        Color blood_color;

        const float time_out = 3.0f;
        float delta_time = 0.0f;


        bool is_loaded;
        /// <summary>
        /// Field defaults are set before Start runs, so a colour passed to setBloodColor earlier is
        /// kept.
        /// </summary>
        BloodStrip()
        {
            is_loaded = false;
            blood_color = Color.red;
        }

        // Use this for initialization
        void Start()
        {
            is_loaded = false;
            root = transform.Find("Canvas");
            panel_buff = root.Find("panel_debuff");
            ani_node = root.Find("ani_node");

            Transform blood_strip = root.Find("blood_strip");
            text_value = blood_strip.Find("text_value").GetComponent<Text>();
            blood_value = blood_strip.Find("blood_value").GetComponent<Image>();

            delta_time = 0.0f;
            // The text and fill are written only when the total is nonzero; the colour is applied
            // either way.
            if (hp_amount != 0)
            {
                text_value.text = hp_curr + "/" + hp_amount;
                blood_value.fillAmount = hp_curr * 1.0f / hp_amount;
            }
            blood_value.color = blood_color;
            is_loaded = true;
        }

        public void setHpAmount(float hp)
        {
            hp_amount = (int)hp;
        }



        public void setCurrHP(float hp)
        {
            // The change is measured against the previous value before it is overwritten. If
            // hp_curr is 80 and hp is 65.7, both are truncated, so the change is 65 - 80 = -15,
            // the popup reads "-15", and with a total of 100 the fill becomes 0.65.
            int hp_change = (int)hp - hp_curr;
            hp_curr = (int)hp;
            delta_time = 0.0f;
            if (is_loaded)
            {
                root.gameObject.SetActive(true);
                text_value.text = hp_curr + "/" + hp_amount;
                blood_value.fillAmount = hp_curr * 1.0f / hp_amount;

                // Only gains get an explicit plus sign; losses already carry a minus sign, and a
                // change of zero shows "0".
                string change_str = hp_change > 0 ? "+" : string.Empty;
                change_str += hp_change;
                GameObject o = GameObject.Instantiate<GameObject>(_prefab_blood, ani_node);
                o.GetComponent<Text>().text = change_str;
                StartCoroutine(delay_to_remove_blood_number(o));
            }
        }


        public void showBlock()
        {
            if (is_loaded)
            {
                root.gameObject.SetActive(true);
                delta_time = 0.0f;
                GameObject o = GameObject.Instantiate<GameObject>(_prefab_blood, ani_node);
                o.GetComponent<Text>().text = "格挡";
                o.GetComponent<Text>().color = Color.white;
                StartCoroutine(delay_to_remove_blood_number(o));
            }
        }

        public void showGold(int money)
        {
            if (is_loaded)
            {
                root.gameObject.SetActive(true);
                delta_time = 0.0f;
                GameObject o = GameObject.Instantiate<GameObject>(_prefab_blood, ani_node);
                o.GetComponent<Text>().text = "+" + money;
                o.GetComponent<Text>().color = Color.yellow;
                StartCoroutine(delay_to_remove_blood_number(o));
            }
        }
        /// <summary>
        /// Fixed lifetime for every popup, whatever its text.
        /// </summary>
        IEnumerator delay_to_remove_blood_number(GameObject popup)
        {
            yield return new WaitForSeconds(0.4f);
            GameObject.Destroy(popup);
            yield return null;
        }



        public void setBloodColor(Color color)
        {
            blood_color = color;
            if (is_loaded)
            {
                blood_value.color = blood_color;
            }
        }
        public void setBuff(bool isShow)
        {
            StartCoroutine(delay_to_set_buff(isShow));
        }
        /// <summary>
        /// Polls at the end of each frame until Start has run, so a call made before the UI is
        /// loaded still takes effect; it requires a child named buff under panel_debuff.
        /// </summary>
        IEnumerator delay_to_set_buff(bool is_show)
        {
            while (true)
            {
                if (is_loaded)
                {
                    Transform buf = panel_buff.Find("buff");
                    buf.gameObject.SetActive(is_show);
                    break;
                }
                yield return new WaitForEndOfFrame();
            }


            yield return null;
        }


        // Update is called once per frame
        void Update()
        {
            // Every popup or HP change resets delta_time to zero, so the bar stays visible until 3
            // s pass with no new event.
            if (delta_time < time_out)
            {
                delta_time += Time.deltaTime;
            }
            else
            {
                root.gameObject.SetActive(false);
            }
        }
    }
}
