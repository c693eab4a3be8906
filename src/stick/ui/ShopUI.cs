/*
 * Builds the shop panel once in Awake: one button per PropType, laid out in a grid of four
 * columns. Each button shows the prop's name, its price and the count held in Server, and clicking
 * it fills the name and description on the right. The buy button spends diamonds through Server
 * for the selected prop and writes the returned totals back into the labels. OnEnable refreshes
 * the diamond and prop counts, switches to shop music and asks the ad manager for a shop ad.
 * OnDisable raises ShopClose and restores the music that fits the active scene. Children are
 * looked up by fixed names, so the prefab hierarchy has to match.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using brarano;

using stick.dao;
using stick.utils;

namespace stick.ui
{
    /// <summary>
    /// 商店UI
    /// </summary>
    public class ShopUI : IDialog
    {
        [SerializeField]
        GameObject _prefabPropItem;

        Server _server;

        Transform _top;
        Transform _right;
        Transform _content;

        AudioClient _audioClient;

        Text _textDiamond;
        Text _textPropName;
        Text _textPropDesc;

        // 商品的列表
        Transform[] _btns;
        PropItem[] _propItems;
        int _currSelected;

        void Awake()
        {
            _server = Server.getInstance();
            GameObject au = GameObject.FindGameObjectWithTag("uiAudio");
            // The UI sound source is optional; every click sound in this class checks it first.
            if (au)
            {
                _audioClient = au.GetComponent<AudioClient>();
            }

            _top = transform.Find("top");
            _textDiamond = _top.Find("img_diamond").Find("text").GetComponent<Text>();

            _right = transform.Find("right");
            _textPropName = _right.Find("prop_name").GetComponent<Text>();
            _textPropDesc = _right.Find("prop_desc").GetComponent<Text>();

            _top.Find("btn_return").GetComponent<Button>().onClick.AddListener(() =>
            {
                if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
                this.gameObject.SetActive(false);
            });
            _right.Find("btn_buy").GetComponent<Button>().onClick.AddListener(this.onBuyBtnClick);

            _content = transform.Find("content");

            // 获得_content中的宽度和高度
            float width = _content.GetComponent<RectTransform>().rect.width;
            float height = _content.GetComponent<RectTransform>().rect.height;

            int left = 20, up = 20;
            // Horizontal step between column centres for four columns of 280-wide items inside
            // 20-unit margins. For example, content 1000 wide gives (1000 - 40 - 280) / 3 ≈ 226.7.
            float dltx = (width - left * 2 - 280) / 3.0f;
            // Vertical step between row centres for items 368 tall, sized so that two rows span
            // the content height inside the margins.
            float dlty = (height - up * 2 - 368) / 1.0f;

            _btns = new Transform[(int)PropType.Count];
            _propItems = new PropItem[(int)PropType.Count];

            // init content item
            for (int i = 0; i < (int)PropType.Count; ++i)
            {
                // init prop data
                PropItem item = XMLConfigure.getInstance().getPropByType((PropType)i);
                _propItems[i] = item;
                // init ui
                Transform btn = Instantiate(_prefabPropItem, this._content).transform;
                _btns[i] = btn;
                // Items are placed by their centres: index i sits in column i % 4 and row i / 4.
                // For example, i = 5 gives x = 160 + dltx and y = -204 - dlty.
                btn.GetComponent<RectTransform>().anchoredPosition = new Vector2(left + 140 + dltx * (i % 4), -up - 184 - dlty * (i / 4));
                btn.Find("text_name").GetComponent<Text>().text = item.name;
                btn.Find("text_price").GetComponent<Text>().text = item.price.ToString();
                Transform flag = btn.Find("flag");
                for (int j = 0; j < (int)PropType.Count; ++j)
                {
                    // Each item carries flag_0 up to flag_(Count-1) and shows only the one
                    // matching its own prop.
                    flag.Find("flag_" + j).gameObject.SetActive(i == j);
                }
                btn.Find("img_number").Find("text").GetComponent<Text>().text = _server.getPropCount((PropType)i).ToString();

                // A fresh copy is made per iteration because the lambda would otherwise capture
                // the single shared loop variable, and every button would select the final value.
                int index = i;
                btn.GetComponent<Button>().onClick.AddListener(() =>
                {
                    selectedPropItem(index);
                });
            }
            // This selection also plays the click sound, because it goes through the same path as
            // a button click.
            selectedPropItem(0);
        }

        void OnEnable()
        {
            // OnEnable also runs right after Awake on first activation, so these labels are
            // refreshed every time the shop is shown.
            _textDiamond.text = _server.getDiamond().ToString();
            for (int i = 0; i < _btns.Length; ++i)
            {
                if (null == _btns[i])
                {
                    Debug.LogError("ShopUI.OnEnable(): update prop count, node not found!!!");
                    continue;
                }
                _btns[i].Find("img_number").Find("text").GetComponent<Text>().text = _server.getPropCount((PropType)i).ToString();
            }

            GameObject audioManager = GameObject.FindGameObjectWithTag("AudioManager");
            if (null != audioManager)
            {
                AudioManager manager = audioManager.GetComponent<AudioManager>();
                if (null != manager)
                {
                    manager.playBackGroundMusic(AudioManager.BGM.Shop);
                }
            }

            GameObject obj = GameObject.FindGameObjectWithTag("AdverManager");
            if (null != obj)
            {
                AdverManager adv = obj.GetComponent<AdverManager>();
                adv.showAdver(stick.dao.EventSource.ESShopUI);
            }
        }

        void OnDisable()
        {
            closeDialog();

            GameObject audioManager = GameObject.FindGameObjectWithTag("AudioManager");
            if (null == audioManager)
            {
                return;
            }
            AudioManager manager = audioManager.GetComponent<AudioManager>();
            if (null == manager)
            {
                return;
            }
            string scene = SceneManager.GetActiveScene().name;
            // Scenes whose name contains GameScene_ get the in-game music; any other scene gets
            // the normal music.
            if (scene.IndexOf("GameScene_") == -1)
            {
                manager.playBackGroundMusic(AudioManager.BGM.Normal);
            }
            else
            {
                manager.playBackGroundMusic(AudioManager.BGM.Game);
            }
        }

        void selectedPropItem(int index)
        {
            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");

            _currSelected = index;
            _textPropName.text = _propItems[_currSelected].name;
            _textPropDesc.text = _propItems[_currSelected].desc;
        }

        // 购买道具
        void onBuyBtnClick()
        {
            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");

            int price = _propItems[_currSelected].price;
            // The buttons were built in PropType order, so the selected index doubles as the prop
            // type.
            if (_server.getDiamond() >= price)
            {
                // updateDiamond returns the new total, which is shown directly instead of being
                // read again.
                int diamond = _server.updateDiamond(-price);
                _textDiamond.text = diamond.ToString();
                int propCnt = _server.updateProp((PropType)_currSelected, 1);
                _btns[_currSelected].Find("img_number").Find("text").GetComponent<Text>().text = propCnt.ToString();
            }
            else
            {
                Debug.Log("Diamond is not enough....");
            }
        }

        public override void closeDialog()
        {
            distributeEvent(EDialogEvent.ShopClose);
        }
    }

}
