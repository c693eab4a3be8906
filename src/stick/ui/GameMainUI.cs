/*
 * Drives the main menu scene. It has three panels (main, select and progress), and selectedUI
 * keeps one of them active; it also opens help, sign-in, shop and lottery pop-ups. Start wires
 * every button once and builds one card per saved game progress read from Server. Start also
 * creates the persistent background-music object when none tagged AudioManager exists yet.
 * Choosing or creating a progress stores its id in GameTmpConfigure and loads the GameMap scene,
 * where GameMapUI reads that id back. The audio toggles mirror and write AudioManager volumes, and
 * panel switches ask AdverManager for an ad matching the new screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using stick.dao;
using stick.utils;

namespace stick.ui
{
    public class GameMainUI : MonoBehaviour
    {
        /// <summary>
        /// Which panel selectedUI leaves active; any value other than Main or Select is handled as
        /// Progress.
        /// </summary>
        private enum LayerType
        {
            Main,
            Select,
            Progress
        }

        /// <summary>
        /// Targets for changeScene; MapScene maps to the scene named GameMap.
        /// </summary>
        private enum NextScene
        {
            MapScene,
            UnLimitScene
        }

        /// <summary>
        /// Instantiated at the end of Start only when no object tagged AudioManager exists, then
        /// kept alive across scene loads.
        /// </summary>
        [SerializeField]
        private GameObject _prefab_bg_music;
        [SerializeField]
        private GameObject _prefab_ui_shop;  // 商店ui
        [SerializeField]
        private GameObject _prefab_normal_dialog;
        [SerializeField]
        private GameObject _prefab_lottery;  // 抽奖面板

        private GameObject _instanceDialog;  // 通用对象

        /// <summary>
        /// Inspector-assigned panels; selectedUI keeps exactly one of these three active.
        /// </summary>
        public GameObject         panel_main;
        public GameObject         panel_select;
        public GameObject         panel_progress;

        /// <summary>
        /// Both are looked up by name among this object's direct children in Start and switched on
        /// by onSubMenuClick.
        /// </summary>
        private Transform         dialog_help;      // 帮助面板对象
        private GameObject        panel_sign;       // 签到面板对象

        /// <summary>
        /// Card prefab cloned by initGameProgressUI for each saved progress and for the new-game
        /// slot. It must contain panel_flag with flag_0..flag_3, panel_delete, text_status,
        /// text_content and img_time/text_time.
        /// </summary>
        public GameObject         prefabItemGame;   // game item

        private List<GameObject>  game_items;

        /// <summary>
        /// Stays null when no uiAudio-tagged object exists; every sound call checks it first, so
        /// the menu then runs silently.
        /// </summary>
        private AudioClient      _audioClient;
        /// <summary>
        /// Resolved in Awake and used without null checks, so the scene needs an object tagged
        /// AdverManager.
        /// </summary>
        private AdverManager     adManager;


        // 音乐开关
        private Toggle            _toggleMusic;
        // 音效开关
        private Toggle            _toggleEffect;



       /// <summary>
       /// Awake runs before OnEnable and Start on this object, so adManager is ready for the ad
       /// requested in OnEnable.
       /// </summary>
       void Awake()
        {
            GameObject obj = GameObject.FindGameObjectWithTag("AdverManager");
            adManager = obj.GetComponent<AdverManager>();
        }


		// Use this for initialization
		void Start()
		{
            // 绑定 ui声音
            GameObject   uiAudioObject = GameObject.FindGameObjectWithTag("uiAudio");
            // Without a uiAudio object, _audioClient is left null rather than failing.
            if (null == uiAudioObject)
            {
            }
            else
            {
                _audioClient = uiAudioObject.GetComponent<AudioClient>();
            }

            game_items = new List<GameObject>();
            // Each init wires its panel's buttons once; they rely on panel_main, panel_select and
            // panel_progress being assigned in the inspector.
            initMainUI();
            initSelectUI();
            initGameProgressUI();

            this.dialog_help = transform.Find("dialog_help");
            this.panel_sign = transform.Find("panel_sign").gameObject;

            // A music object surviving from an earlier visit is found by tag and kept, so a second
            // copy is not made when returning to this scene.
            GameObject bgMusicObject = GameObject.FindGameObjectWithTag("AudioManager");

            if (null == bgMusicObject)
            {
                // This runs after initMainUI has already started delaySetToggle, which is why that
                // coroutine keeps polling on later frames.
                bgMusicObject = Instantiate<GameObject>(this._prefab_bg_music, transform.parent);
                GameObject.DontDestroyOnLoad(bgMusicObject);
            }
        }



        // Update is called once per frame
        void Update()
        {
            // 返回键
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                // Back leaves the select or progress panel for the main panel; on the main panel
                // it hands off to AdverManager's exit handling.
                if (panel_progress.activeSelf || panel_select.activeSelf)
                {
                    selectedUI(LayerType.Main);
                }
                else
                {
                    adManager.exitGame();
                }
            }
        }

        /// <summary>
        /// Runs on every activation of this component, not just the first, so the main-screen ad is
        /// requested each time.
        /// </summary>
        void OnEnable()
        {
            adManager.showAdver(EventSource.ESMainUI, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Quits the application only for the Close event; other events are ignored.
        /// </summary>
        public void on_dialog_close_Callback(EDialogEvent type)
        {
            if (EDialogEvent.Close == type)
            {
                Application.Quit();
            }
        }


       /// <summary>
       /// Wires the main panel once. Start goes straight to the progress panel, skipping select.
       /// Sub-menu buttons btn_0..btn_3 map to onSubMenuClick types 0..3. The lottery panel is only
       /// created on first use.
       /// </summary>
       private void initMainUI()
       {
           Button btnStart   = panel_main.transform.Find("btnStart").GetComponent<Button>();

           btnStart.onClick.AddListener(() => {
                selectedUI(LayerType.Progress);
            });

           RectTransform panel_sub_menu = panel_main.transform.Find("panel_sub_menu").GetComponent<RectTransform>();
           for (int i = 0; i < 4; ++i)
           {
               // Copy of the loop variable so each listener keeps its own index; capturing i
               // directly would hand every button the final value 4.
               int type = i;
               panel_sub_menu.Find("btn_" + i).GetComponent<Button>().onClick.AddListener(() => {
                   onSubMenuClick(type);
               });
           }
           showSubMenu(true, true, true, true);

           _toggleEffect = panel_main.transform.Find("toggle_effect").GetComponent<Toggle>();
           _toggleMusic  = panel_main.transform.Find("toggle_music").GetComponent<Toggle>();
           // The bool argument is ignored; onToggleSelected rereads isOn from the toggle fields.
           _toggleEffect.onValueChanged.AddListener((bool isOn) => {
               onToggleSelected("effect");
           });
           _toggleMusic.onValueChanged.AddListener((bool isOn) => {
               onToggleSelected("music");
           });

           Button btnLottery = panel_main.transform.Find("lotteryBG").Find("button").GetComponent<Button>();
           btnLottery.onClick.AddListener(() => {
               // Looked up by name on each click, so the name assigned below makes later clicks
               // reuse the first instance instead of stacking copies.
               Transform panel_lottery = panel_main.transform.Find("panel_lottery");
               if (null == panel_lottery)
               {
                   GameObject lottery = Instantiate<GameObject>(_prefab_lottery, panel_main.transform);
                   lottery.name = "panel_lottery";
                   panel_lottery = lottery.transform;
               }
               panel_lottery.GetComponent<LotteryUI>().openLottery(LotteryUI.WorkMode.Normal);
           });

           // Started before Start creates the music object, so the toggles cannot be synced
           // synchronously here.
           StartCoroutine(delaySetToggle());
       }

        /// <summary>
        /// Polls once per frame, for up to 120 frames, for the AudioManager and copies its volumes
        /// into the toggles. If none appears in that window, the toggles keep their scene values.
        /// Assigning isOn fires onValueChanged when the value changes, so onToggleSelected then
        /// writes that volume back as 0 or defaultVolume.
        /// </summary>
        private IEnumerator delaySetToggle()
        {
            GameObject audioManagerObj = null;
            int        waitFrames      = 120;
            while (waitFrames > 0)
            {
                waitFrames--;
                audioManagerObj = GameObject.FindGameObjectWithTag("AudioManager");
                if (null != audioManagerObj)
                {
                    AudioManager audioManager = audioManagerObj.GetComponent<AudioManager>();
                    _toggleEffect.isOn = audioManager.EffectVolume > 0f;
                    // Unlike the effect line, the music toggle reports the muted state:
                    // MusicVolume 0 gives isOn true, and 0.5 gives false.
                    _toggleMusic.isOn  = audioManager.MusicVolume <= 0f;
                    break;
                }
                yield return null;
            }
            yield return null;
        }

        /// <summary>
        /// Wires the select panel: return goes back to main, item0 opens the progress panel and
        /// item1 requests the unlimited scene.
        /// </summary>
        private void initSelectUI()
        {
            Button btnReturn = panel_select.transform.Find("btn_return").GetComponent<Button>();

            btnReturn.onClick.AddListener(() =>
            {
                selectedUI(LayerType.Main);
            });


            Button itemG0 = panel_select.transform.Find("item0").GetComponent<Button>();
            Button itemG1 = panel_select.transform.Find("item1").GetComponent<Button>();

            itemG0.onClick.AddListener(() => {
                selectedUI(LayerType.Progress);
            });

            itemG1.onClick.AddListener(() => {
                changeScene(NextScene.UnLimitScene);
            });
        }

        /// <summary>
        /// Builds the progress panel once from Server's saved progresses. With none, it shows
        /// panel_create directly. With one to three, it lays out cards in panel_items, adding a
        /// trailing new-game card while fewer than three exist. More than three only logs an error
        /// and leaves both sub-panels as the scene set them. Cards are never rebuilt, so deleting
        /// converts a card in place.
        /// </summary>
        private void initGameProgressUI()
        {
            List<game_progress> progressList = Server.getInstance()
                                             .getAllGameProgress();

            // Read once here; the return-button handler below keeps this value even after
            // progresses are created or deleted.
            int    progress_count =  progressList.Count;

            // get panel_create
            Transform panel_create = panel_progress.transform.Find("panel_create");

            Transform panel_items = panel_progress.transform.Find("panel_items");
            Button btn_main = panel_items.Find("btn_main").GetComponent<Button>();
            Button btn_return = panel_create.Find("btn_return").GetComponent<Button>();

            btn_main.onClick.AddListener(() => {
                selectedUI(LayerType.Main);
            });
            btn_return.onClick.AddListener(() => {
                // With no saved progress there is no card list to return to, so back goes to the
                // main panel instead.
                if (0 == progress_count)
                {
                    selectedUI(LayerType.Main);
                }
                else
                {
                    if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
                    panel_create.gameObject
                                .SetActive(false);
                    panel_items.gameObject
                               .SetActive(true);
                }
            });

            // adding events
            for (int i = 0; i < 3; ++i)
            {
                // Buttons btn_0..btn_2 create a progress with difficulty 0..2. The new id is
                // stored in GameTmpConfigure before GameMap loads, and GameMapUI reads it there.
                Button btn = panel_create.Find("btn_" + i).GetComponent<Button>();
                int difficult = i;
                btn.onClick.AddListener(() => {
                    int progressId = Server.getInstance()
                                       .addGameProgress(0, difficult);

                    GameTmpConfigure.getInstance()
                                    .setSelectedProgress(progressId);
                    changeScene(NextScene.MapScene);
                });
            }

            // according to progress_count decide to show create or player's info.
            if (0 == progress_count)
            {
                panel_create.gameObject
                            .SetActive(true);
                panel_items.gameObject
                           .SetActive(false);
            }
            else if (progress_count <= 3)
            {
                panel_create.gameObject
                            .SetActive(false);
                panel_items.gameObject
                           .SetActive(true);
                // Slots are the saved progresses plus a new-game card, capped at three. With 1
                // progress there are 2 slots at x = -360 and 360. With 2 or 3 progresses there are
                // 3 slots at x = -512, 0 and 512, and the third is a new-game card only in the
                // case of 2.
                int    count = (3 == progress_count) ? 3 : (progress_count+1);
                int    start = 0;
                int    step  = 0;

                if (3 == count)
                {
                    start = -512;
                    step  = 512;
                }
                else
                {
                    start = -360;
                    step  = 720;
                }
                // create a prefabItemI
                for (int i = 0; i < count; ++i)
                {
                    GameObject item = Instantiate<GameObject>(this.prefabItemGame, panel_items);
                    item.GetComponent<RectTransform>()
                        .anchoredPosition = new Vector2(start + step * i, 0);

                    Transform panel_flag       = item.transform.Find("panel_flag");
                    Transform panel_delete     = item.transform.Find("panel_delete");

                    Text      text_status      = item.transform.Find("text_status").GetComponent<Text>();

                    Text      text_context     = item.transform.Find("text_content").GetComponent<Text>();

                    Transform img_time         = item.transform.Find("img_time");
                    Text      text_time        = img_time.Find("text_time").GetComponent<Text>();

                    // The slot just past the last saved progress is the new-game card; it only
                    // exists when progress_count is 1 or 2.
                    if (i == progress_count)
                    {
                        // Only flag_3 is shown on the new-game card; saved cards later show the
                        // flag whose index equals their difficulty.
                        for (int j = 0; j < 4; j ++)
                        {
                            panel_flag.Find("flag_" + j)
                                      .gameObject
                                      .SetActive((3 == j));
                        }

                        img_time.gameObject
                                .SetActive(false);
                        panel_delete.gameObject
                                    .SetActive(false);

                        text_status.gameObject
                                   .SetActive(false);
                        text_context.gameObject
                                    .SetActive(true);
                        text_context.text  = "新游戏";
                        // Moves the label 100 units below its current position; the delete handler
                        // applies the same shift when it converts a card.
                        text_context.transform.localPosition = new Vector3(text_context.transform.localPosition.x, text_context.transform.localPosition.y - 100, text_context.transform.localPosition.z);
                        // create new game.
                        item.GetComponent<Button>().onClick.AddListener(() => {
                            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
                            panel_create.gameObject
                                        .SetActive(true);
                            panel_items.gameObject
                                       .SetActive(false);
                        });
                    }
                    else
                    {
                        // The displayed level is the stored currLevel plus one; for example,
                        // stored 2 is shown as level 3.
                        int    currLevel   = progressList[i].currLevel + 1;
                        int    progress_id = progressList[i].id;

                        for (int j = 0; j < 4; j ++)
                        {
                            panel_flag.Find("flag_" + j)
                                      .gameObject
                                      .SetActive((3 == j));
                        }

                        // Difficulty 0 and 1 have their own labels, and any other value uses the
                        // third label; the stored time follows in parentheses.
                        if (0 == progressList[i].difficult)
                        {
                            text_time.text = "简单(" + progressList[i].time + ")";
                        }
                        else if (1 == progressList[i].difficult)
                        {
                            text_time.text = "困难(" + progressList[i].time + ")";
                        }
                        else
                        {
                            text_time.text = "疯狂(" + progressList[i].time + ")";
                        }

                        for (int j = 0; j < 4; j ++)
                        {
                            panel_flag.Find("flag_" + j)
                                      .gameObject
                                      .SetActive((progressList[i].difficult == j));
                        }

                        // 最后通关之后会 + 1
                        if (6 == currLevel )
                        {
                            // Reached when stored currLevel is 5 (6 after adding one). The card
                            // shows the finished text and hides the level line, but clicking it
                            // still opens the map for this progress.
                            text_context.text = "游戏已结束";
                            text_status.gameObject
                                       .SetActive(false);
                        }
                        else
                        {
                            text_status.text = "第" + (progressList[i].currLevel + 1) + "关";
                            text_context.text = "继续游戏";
                        }

                        // Selecting a saved card stores its id for GameMapUI and loads GameMap.
                        item.GetComponent<Button>().onClick.AddListener(() => {
                               // change to select progress scene
                            GameTmpConfigure.getInstance()
                                            .setSelectedProgress(progress_id);
                            changeScene(NextScene.MapScene);
                        });

                        // Deletion takes two steps: btn_delete only reveals btn_ok, btn_cancel and
                        // the prompt; btn_ok deletes, and btn_cancel hides them again.
                        panel_delete.gameObject
                                    .SetActive(true);
                        Button btn_delete = panel_delete.Find("btn_delete").GetComponent<Button>();
                        Button btn_ok     = panel_delete.Find("btn_ok").GetComponent<Button>();
                        Button btn_cancel = panel_delete.Find("btn_cancel").GetComponent<Button>();
                        Transform prompt = panel_delete.Find("text_prompt");

                        btn_delete.onClick.AddListener(() => {
                            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
                            btn_cancel.gameObject
                                      .SetActive(true);
                            btn_ok.gameObject
                                  .SetActive(true);
                            prompt.gameObject
                                  .SetActive(true);
                       });

                        // Deletes the progress from Server and turns this card into a new-game
                        // card without relayout, so the card keeps its old slot position and the
                        // slot count stays the same.
                        btn_ok.onClick.AddListener(() => {
                            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
                            Server.getInstance()
                                  .deleteGameProgress(progress_id);
                            for (int j = 0; j < 4; j ++)
                            {
                                panel_flag.Find("flag_" + j)
                                          .gameObject
                                          .SetActive((3 == j));
                            }

                            panel_delete.gameObject
                                        .SetActive(false);

                            text_status.gameObject
                                       .SetActive(false);
                            img_time.gameObject
                                    .SetActive(false);
                            text_context.text  = "新游戏";
                            text_context.transform.localPosition = new Vector3(text_context.transform.localPosition.x, text_context.transform.localPosition.y - 100, text_context.transform.localPosition.z);

                            // Drops the continue-game listener added above before attaching the
                            // new-game one; without this, a click would both open panel_create and
                            // load the deleted progress.
                            item.GetComponent<Button>().onClick.RemoveAllListeners();
                                // create new game.
                            item.GetComponent<Button>().onClick.AddListener(() => {
                                panel_create.gameObject
                                            .SetActive(true);
                                panel_items.gameObject
                                           .SetActive(false);
                            });
                        });

                        btn_cancel.onClick.AddListener(() => {
                            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
                            btn_cancel.gameObject
                                      .SetActive(false);
                            btn_ok.gameObject
                                  .SetActive(false);
                            prompt.gameObject
                                  .SetActive(false);
                        });
                    }
                }
            }
            else
            {
                Debug.LogErrorFormat("GameProgress count: {0} is to large", progress_count);
            }
        }

        /// <summary>
        /// Plays the click sound, shows exactly one panel and requests the matching ad. Select
        /// requests no ad, and any unlisted value behaves as Progress.
        /// </summary>
        private void selectedUI(LayerType type)
        {
            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
            switch (type)
            {
            case LayerType.Main:
                panel_main.SetActive(true);
                panel_select.SetActive(false);
                panel_progress.SetActive(false);
                adManager.showAdver(EventSource.ESMainUI, string.Empty, string.Empty, string.Empty);
                break;
            case LayerType.Select:
                panel_main.SetActive(false);
                panel_select.SetActive(true);
                panel_progress.SetActive(false);
                break;
            case LayerType.Progress:
            default:
                panel_main.SetActive(false);
                panel_select.SetActive(false);
                panel_progress.SetActive(true);
                adManager.showAdver(EventSource.ESProgressUI, string.Empty, string.Empty, string.Empty);
                break;
            }
        }

        /// <summary>
        /// Plays the click sound before switching; MapScene loads GameMap synchronously by name.
        /// </summary>
        private void changeScene(NextScene type)
        {
            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
            switch (type)
            {
            case NextScene.MapScene:
                SceneManager.LoadScene("GameMap"); // MapScene
                break;
            case NextScene.UnLimitScene:
                Debug.Log("无尽模式尚未开启");
                break;
            default:
                Debug.LogError("Unknow scene");
                break;
            }
        }

        private void showSubMenu(bool showHelp, bool showSign, bool showShop, bool showDiamond)
        {
        }

        #region 按钮返回
        /// <summary>
        /// Types match sub-menu buttons btn_0..btn_3: 0 opens help, 1 opens sign-in, 2 opens the
        /// shop and 3 only logs.
        /// </summary>
        private void onSubMenuClick(int type)
        {
            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
            switch (type)
            {
            case 0:
                this.dialog_help.gameObject.SetActive(true);
                adManager.showAdver(EventSource.ESHelpUI, string.Empty, string.Empty, string.Empty);
                break;
            case 1:
                this.panel_sign.SetActive(true);
                adManager.showAdver(EventSource.ESSignUI, string.Empty, string.Empty, string.Empty);
                break;
            case 2:
                // The shop is instantiated once under this object and named ui_shop, so later
                // clicks find and reactivate it instead of creating another.
                Transform _uishop = transform.Find("ui_shop");

                // 不存在
                if (null == _uishop)
                {
                    _uishop = Instantiate<GameObject>(_prefab_ui_shop, transform).transform;
                    _uishop.name = "ui_shop";
                }
                else
                {
                    _uishop.gameObject
                           .SetActive(true);
                }
                break;
            case 3:
                Debug.Log("ui: diamond");
                break;
            }
        }
        #endregion


        /// <summary>
        /// Writes one volume from its toggle: music on sets MusicVolume to 0, and effect on sets
        /// EffectVolume to defaultVolume. When no AudioManager exists yet it returns without
        /// storing anything, so the toggle state and the volume can differ until delaySetToggle
        /// syncs them.
        /// </summary>
        private void onToggleSelected(string type)
        {
            GameObject audioManagerObj = GameObject.FindGameObjectWithTag("AudioManager");

            if (null == audioManagerObj)
            {
                return ;
            }

            AudioManager audioManager  = audioManagerObj.GetComponent<AudioManager>();

            // Any type other than "music" is treated as the effect toggle.
            if ("music" == type)
            {
                audioManager.MusicVolume = _toggleMusic.isOn ? 0.0f : AudioManager.defaultVolume;
            }
            else //  effect
            {
                audioManager.EffectVolume = _toggleEffect.isOn ? AudioManager.defaultVolume : 0.0f;
            }
        }
    }
}
