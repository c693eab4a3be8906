/*
 * Runs a seven-day sign-in streak whose dates are stored in PlayerPrefs as one comma-joined
 * string. Each time the panel is shown, OnEnable reloads the dates and uses the gap between the
 * last sign-in and today to decide whether signing is allowed and whether the streak restarts. It
 * saves that result back, then marks the signed days and highlights either the next day to claim
 * or the last one claimed. onSignClick appends the current time, saves it, and pays the reward for
 * that streak position as diamonds through Server.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using stick.utils;
using System.Collections.Generic;
using System.Text;

namespace stick.ui
{

    internal class SignUI : MonoBehaviour
    {
        // 签到的图片
        [SerializeField]
        Sprite _spriteNormal;
        [SerializeField]
        Sprite _spriteSelected;
        [SerializeField]
        Sprite _spriteFinalNormal;
        [SerializeField]
        Sprite _spriteFinalSelected;

        Button _btnSign;
        Text _textSignBtn;
        Image[] _signItems;

        const int SignDays = 7;
        /// <summary>
        /// Diamond reward for each streak position; the seventh day also gets its own sprites.
        /// </summary>
        readonly int[] _signReward = new int[SignDays] { 100, 100, 200, 200, 300, 300, 500 };

        // 存储进度的key
        const string _signPrefKey = "SignInfo";
        const char _splitCharacter = ',';

        List<DateTime> _dateTimes;
        
        bool _canSign;

        bool[] _signed;
        AudioClient _audioClient;

        SignUI()
        {
            _dateTimes = new List<DateTime>(SignDays);
            _signed = new bool[SignDays];
            _signItems = new Image[SignDays];
            for (int i = 0; i < _signed.Length; ++i)
            {
                _signed[i] = false;
            }
        }

        int getIntervalDay(DateTime prev, DateTime curr)
        {
            // Gives the whole-day difference with the time of day dropped; it is negative when
            // curr is an earlier date than prev.
            prev = new DateTime(prev.Year, prev.Month, prev.Day);
            curr = new DateTime(curr.Year, curr.Month, curr.Day);
            return (curr - prev).Days;
        }

        // Use this for initialization
        void Awake()
        {
            Transform bg = transform.Find("img_bg");

            Transform content = bg.Find("img_content");
            for (int i = 0; i < SignDays; ++i)
            {
                Transform item = content.Find("item_" + i);
                _signItems[i] = item.GetComponent<Image>();
                Text reward = item.Find("number").Find("value").GetComponent<Text>();
                reward.text = _signReward[i].ToString();
            }

            bg.Find("btn_close").GetComponent<Button>().onClick.AddListener(() =>
            {
                _audioClient.playEffect("musics/effect_btn_click");
                this.gameObject.SetActive(false);
            });

            _btnSign = content.Find("btn_sign").GetComponent<Button>();
            _textSignBtn = _btnSign.transform.Find("text").GetComponent<Text>();
            _btnSign.onClick.AddListener(onSignClick);

            // Expects an object tagged uiAudio that has an AudioClient, since the click handlers
            // use it without a check.
            _audioClient = GameObject.FindGameObjectWithTag("uiAudio").GetComponent<AudioClient>();
        }

        void OnEnable()
        {
            // Cleared before reading because the same instance is reopened, and the list would
            // otherwise gain duplicate dates.
            _dateTimes.Clear();
            for(int i=0; i< _signed.Length; i++)
            {
                _signed[i] = false;
            }
            readSignInfoFromDB();

            DateTime now = DateTime.UtcNow;
            // 判断是否可以签到.
            if (_dateTimes.Count == 0)
            {
                _canSign = true;
            }
            else if (_dateTimes.Count < SignDays)
            {
                int dayInterval = getIntervalDay(_dateTimes[_dateTimes.Count - 1], now);
                switch (dayInterval)
                {
                    case 0: _canSign = false; break;
                    case 1: _canSign = true; break;
                    // Any gap other than 0 or 1 days, including a negative gap when the clock has
                    // been set back, breaks the streak and starts again at day one.
                    default:
                        _dateTimes.Clear();
                        _canSign = true;
                        break;
                }
            }
            else
            {
                int dayInterval = getIntervalDay(_dateTimes[_dateTimes.Count - 1], now);
                if (dayInterval == 0)
                {
                    _canSign = false;
                }
                else
                {
                    // After a full week, any day other than the last signed one starts a new
                    // cycle.
                    _dateTimes.Clear();
                    _canSign = true;
                }
            }
            // 更新可能修改的值
            writeSignInfoToDB();

            for (int i = 0; i < _dateTimes.Count; ++i)
            {
                _signed[i] = true;
            }

            _btnSign.interactable = _canSign;
            _textSignBtn.text = _canSign ? "签到" : "已签到";

            int selectedIndex = 0;
            if (_canSign)
            {
                // For example, with three days signed and the last one yesterday, signing is
                // allowed and item 3, the fourth day, is highlighted.
                selectedIndex = _dateTimes.Count;
            }
            else
            {
                selectedIndex = _dateTimes.Count > 0 ? _dateTimes.Count - 1 : 0;
            }

            for (int i = 0; i < _signed.Length; ++i)
            {
                _signItems[i].transform.Find("sign_flag").gameObject.SetActive(_signed[i]);
                if (i == (SignDays - 1))
                {
                    _signItems[i].sprite = selectedIndex == i ? _spriteFinalSelected : _spriteFinalNormal;
                }
                else
                {
                    _signItems[i].sprite = selectedIndex == i ? _spriteSelected : _spriteNormal;
                }
            }
        }

        void onSignClick()
        {
            _audioClient.playEffect("musics/effect_btn_click");

            DateTime now = DateTime.UtcNow;
            _dateTimes.Add(now);
            // The new count is the streak position; for example, the fourth sign-in pays
            // _signReward[3], which is 200 diamonds.
            int index = _dateTimes.Count;

            _signed[index - 1] = true;
            _canSign = false;

            // The dates are stored before the reward is paid.
            writeSignInfoToDB();

            for (int i = 0; i < _signed.Length; ++i)
            {
                _signItems[i].transform.Find("sign_flag").gameObject.SetActive(_signed[i]);
            }

            _btnSign.interactable = false;
            _textSignBtn.text = "已签到";

            stick.dao.Server.getInstance().updateDiamond(_signReward[index - 1]);
        }

        void readSignInfoFromDB()
        {
            string val = PlayerPrefs.GetString(_signPrefKey, string.Empty);
            if (val.Length <= 0)
            {
                return;
            }
            // Entries that fail to parse are logged and skipped, so the loaded streak can be
            // shorter than the stored string.
            string[] dts = val.Split(_splitCharacter);
            for (int i = 0; i < dts.Length; ++i)
            {
                DateTime dtTmp;
                bool success = DateTime.TryParse(dts[i], out dtTmp);
                if (success)
                {
                    _dateTimes.Add(dtTmp);
                }
                else
                {
                    brarano.Utils.Log("Error in SignUI, parse DateTime failed: " + dts[i]);
                }
            }
        }

        void writeSignInfoToDB()
        {
            StringBuilder sb = new StringBuilder(512);
            for (int i = 0; i < _dateTimes.Count; ++i)
            {
                // Uses the default ToString format, which readSignInfoFromDB parses back with
                // TryParse.
                sb.Append(_dateTimes[i].ToString());
                if (i != (_dateTimes.Count - 1))
                {
                    sb.Append(_splitCharacter);
                }
            }
            PlayerPrefs.SetString(_signPrefKey, sb.ToString());
            PlayerPrefs.Save();
        }
    }

}
