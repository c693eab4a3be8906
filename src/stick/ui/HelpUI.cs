/*
 * Controls the help dialog. Seven bottom buttons act as tabs: the chosen one is made
 * non-interactable and an arrow slides under it. The close button hides the dialog, which triggers
 * OnDisable, and OnDisable returns to the first tab so every reopening starts there.
 */
using UnityEngine;
using UnityEngine.UI;

using stick.utils;

namespace stick.ui
{
    public class HelpUI : MonoBehaviour
    {
        private const int btn_count = 7;

        private Transform         _panel_desc;
        private Transform         _panel_info;

        private Button[]          buttons;
        private RectTransform     _arrow;

        private AudioClient      _audioClient;

       /// <summary>
       /// Sizes the button array to btn_count; Start then expects children btn_0 through btn_6
       /// under panel_bottom.
       /// </summary>
       private
        HelpUI()
        {
            buttons = new Button[btn_count];
        }

        private void Start()
        {
            GameObject uiAudioObject = GameObject.FindGameObjectWithTag("uiAudio");
            if (uiAudioObject)
            {
                _audioClient = uiAudioObject.GetComponent<AudioClient>();
            }
            Transform img_bg = transform.Find("img_bg");
            img_bg.Find("btn_close")
                  .GetComponent<Button>()
                  .onClick
                  .AddListener(closeHelpUI);
            _panel_desc      = img_bg.Find("panel_all_desc");
            _panel_info      = img_bg.Find("panel_single");

            Transform   panel_bottom  = img_bg.Find("panel_bottom");

            _arrow                    = panel_bottom.Find("flag_arrow")
                                        .GetComponent<RectTransform>();

            for (int i = 0; i < buttons.Length; ++i)
            {
                buttons[i] = panel_bottom.Find("btn_" + i)
                                         .GetComponent<Button>();
                int idx = i;
                buttons[i].onClick.AddListener(() => { onRoleSelected(idx); });
            }

            // The arrow takes the button's x and keeps its own y; tab 0 starts selected and
            // disabled.
            _arrow.anchoredPosition = new Vector2(buttons[0].GetComponent<RectTransform>().anchoredPosition.x, this._arrow.anchoredPosition.y);
            buttons[0].interactable = false;
        }

        private void onRoleSelected(int index)
        {
             if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
            _arrow.anchoredPosition = new Vector2(buttons[index].GetComponent<RectTransform>().anchoredPosition.x, this._arrow.anchoredPosition.y);

            for (int i = 0; i < buttons.Length; ++i)
            {
                // Only the chosen tab is disabled; for example, index 2 leaves 0, 1 and 3..6
                // clickable.
                buttons[i].interactable = !(index == i);
            }
        }

        private void closeHelpUI()
        {
            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
            gameObject.SetActive(false);
        }

        void OnDisable()
        {
            _arrow.anchoredPosition = new Vector2(buttons[0].GetComponent<RectTransform>().anchoredPosition.x, this._arrow.anchoredPosition.y);

            for (int i = 0; i < buttons.Length; ++i)
            {
                buttons[i].interactable = !(0 == i);
            }
        }
    }
}
