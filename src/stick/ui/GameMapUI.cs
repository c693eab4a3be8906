/*
 * Runs the level map for the progress chosen on the main menu. Awake reads that id from
 * GameTmpConfigure, loads the progress from Server, wires six level buttons and the control
 * buttons, and highlights the furthest reachable level. Clicking an unlocked level moves the
 * highlight. Clicking it again, or pressing start, records the level in GameTmpConfigure, looks up
 * its map type in XMLConfigure and loads GameScene_ plus that type. changeLayer switches between
 * the map, the upgrade panel and a shop created on first use.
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
    public class GameMapUI : MonoBehaviour
    {
        /// <summary>
        /// Sub-screens for changeLayer; Shop is instantiated only on its first request.
        /// </summary>
        public enum LayerType
        {
            Map,
            Upgrade,
            Shop
        }


        public GameObject        prefabShop;

        public Transform         ui_map;          // 地图UI
        public GameObject        ui_upgrade;      // 提升面板
        private GameObject       ui_shop;         // 商店面板

        private Text             text_diamond;    // 钻石
        private Text             text_upgrade;    // 提升值

        /// <summary>
        /// Both are clamped to 5 so they always index the six-entry levels array; selectLevel
        /// refuses anything above currMaxLevel.
        /// </summary>
        private int              selectedLevel;   // 已经选择关卡
        private int              currMaxLevel;    // 最高关卡
        private Transform[]      levels;          // levels

        /// <summary>
        /// Highlight node moved onto the selected level button's world position.
        /// </summary>
        private Transform        _ani_selected;  // 当前选择关卡
        private int              currProgressId; // 当前游戏进度ID
        private game_progress    _progress;      // current game progress.
        private AudioClient      _audioClient;
        private AdverManager     adManager;


        void Awake()
        {
            ui_shop    = null;
            // Filled in initMapUI from children btn_0..btn_5 of layer_aim, which must all exist.
            levels = new Transform[6];


            // 绑定 ui声音
            GameObject   uiAudioObject = GameObject.FindGameObjectWithTag("uiAudio");

            if (uiAudioObject)
            {
                _audioClient = uiAudioObject.GetComponent<AudioClient>();
            }


            GameObject    adManagerGO = GameObject.FindGameObjectWithTag("AdverManager");
            if (null != adManagerGO)
            {
               adManager = adManagerGO.GetComponent<AdverManager>();
            }

            this.currProgressId = GameTmpConfigure.getInstance()
                                                  .getSelectedProgress();
            this._progress      = Server.getInstance()
                                               .getGameProgress(currProgressId);
            // For example, currLevel 2 unlocks levels 0..2 and preselects 2, while a finished run
            // with currLevel 5 or more preselects the last level, 5.
            currMaxLevel        = System.Math.Min(_progress.currLevel, 5);
            selectedLevel       = System.Math.Min(_progress.currLevel, 5);

            // Called in Awake so text_diamond and text_upgrade are assigned before OnEnable reads
            // them.
            initMapUI();
        }

        // Use this for initialization
		void Start()
		{
            GameObject obj = GameObject.FindGameObjectWithTag("AudioManager");
            if (null != obj)
            {
                obj.GetComponent<AudioManager>()
                   .playBackGroundMusic(AudioManager.BGM.Normal);
            }
            changeLayer(LayerType.Map);
        }

        /// <summary>
        /// Refreshes the diamond and upgrade counts on each activation, rereading the progress from
        /// Server rather than using the cached _progress.
        /// </summary>
        private void OnEnable()
        {
            text_diamond.text = Server.getInstance().getDiamond().ToString();
            int progressId = GameTmpConfigure.getInstance().getSelectedProgress();
            text_upgrade.text   = Server.getInstance().getGameProgress(progressId).upgradePoint.ToString();
        }

        private void initMapUI()
        {
            Transform layer_aim = ui_map.Find("layer_aim");
            for (int i = 0; i < levels.Length; ++i)
            {
                levels[i] = layer_aim.Find("btn_" + i);
                int idx = i;
                // idx copies i so each listener keeps its own level index instead of the loop's
                // final value.
                levels[i].GetComponent<Button>().onClick.AddListener(() => { onLevelBtnClick(idx); });
            }
            _ani_selected = layer_aim.Find("ani_node");
            selectLevel(selectedLevel);

            // control ui
            Transform layer_ui = ui_map.Find("layer_ui");
            layer_ui.Find("btn_start").GetComponent<Button>().onClick.AddListener(
               () => { onGameCtrlClick("start"); });
            layer_ui.Find("btn_shop").GetComponent<Button>().onClick.AddListener(
               () => { onGameCtrlClick("shop"); });
            layer_ui.Find("btn_upgrade").GetComponent<Button>().onClick.AddListener(
               () => { onGameCtrlClick("upgrade"); });
            layer_ui.Find("btn_return").GetComponent<Button>().onClick.AddListener(
               () => { onGameCtrlClick("return"); });
            text_diamond = layer_ui.Find("img_diamond").Find("text").GetComponent<Text>();
            text_upgrade = layer_ui.Find("img_upgrade").Find("text").GetComponent<Text>();
        }


        /// <summary>
        /// Out-of-range requests are ignored: with currMaxLevel 2, clicking btn_4 plays the map
        /// sound in onLevelBtnClick but moves nothing.
        /// </summary>
        private void selectLevel(int index)
        {
            // 检测index 有效性
            if (index > currMaxLevel)
            {
                return ;
            }

            this.selectedLevel  = index;

            _ani_selected.position = levels[index].position;
        }

        private void onLevelBtnClick(int level)
        {
            if (_audioClient) _audioClient.playEffect("musics/effect_map_click");
            // A second click on the already highlighted level starts it, so the first click only
            // selects.
            if (level == selectedLevel)
            {
                enterGame();
            }
            else
            {
                selectLevel(level);
            }
        }

        private void onGameCtrlClick(string type)
        {
            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
            if (type.Equals("start"))
            {
                enterGame();
            }
            else if (type.Equals("shop"))
            {
                changeLayer(LayerType.Shop);
            }
            else if (type.Equals("upgrade"))
            {
                changeLayer(LayerType.Upgrade);
            }
            else if (type.Equals("return"))
            {
                changeScene("MainScene");
            }
            else
            {
                Debug.LogError("onGameCtrlClick(), error!!!");
            }
        }

        /// <summary>
        /// Stores the selection in GameTmpConfigure before any scene load begins; the map type then
        /// picks the scene name, for example mapType 2 gives GameScene_2.
        /// </summary>
        private void enterGame()
        {
            GameTmpConfigure.getInstance().setCurrLevelInfo(0, selectedLevel);
            int levelId = Server.getInstance().getLevelId(selectedLevel, 0);
            GameTmpConfigure.getInstance().setCurrentLevel(levelId);
            int mapType = XMLConfigure.getInstance().getLevelConfigureById(levelId).mapType;

            // try to enter GameScene.
            changeScene("GameScene_" + mapType);
        }

        private void changeScene(string name)
        {
            // Only names containing GameScene_ take the asynchronous path; MainScene and other
            // names load at once.
            if (name.IndexOf("GameScene_") < 0) // GameMap.
            {
                SceneManager.LoadScene(name);
            }
            else
            {
                StartCoroutine(delay_load_scene(name));
            }
        }

        /// <summary>
        /// Each yield waits for the previous request to finish, so the scene load starts only after
        /// both Resources loads complete.
        /// </summary>
        private IEnumerator delay_load_scene(string name)
        {
            // preload resources
            ResourceRequest    request1 = Resources.LoadAsync("Textures");
            yield return request1;

            ResourceRequest request2 = Resources.LoadAsync("Prefabs");
            yield return request2;


            AsyncOperation async = SceneManager.LoadSceneAsync(name);
            yield return async;
        }

        /// <summary>
        /// Map hides upgrade and shop. Shop leaves the map visible, since the shop is parented
        /// under ui_map. Upgrade hides the map. A Shop request without prefabShop falls through to
        /// the error log.
        /// </summary>
        public void changeLayer(LayerType type)
        {
            if(type == LayerType.Map)
            {
                if (ui_upgrade)
                {
                    ui_upgrade.SetActive(false);
                }

                if (ui_shop)
                {
                    ui_shop.SetActive(false);
                }

                ui_map.gameObject.SetActive(true);
                // Ads are requested only for the map and upgrade screens, and only when an
                // AdverManager was found in Awake.
                if (null != adManager)
                {
                    adManager.showAdver(EventSource.ESMapUI, string.Empty, string.Empty, string.Empty);
                }
            }
            else if (type == LayerType.Shop && null != prefabShop)
            {
                if (ui_upgrade)
                {
                    ui_upgrade.SetActive(false);
                }
                if (null == ui_shop)
                {
                    // Created once and kept; later Shop requests reactivate the same instance.
                    ui_shop = Instantiate<GameObject>(prefabShop, ui_map);
                }
                ui_shop.SetActive(true);
            }
            else if (type == LayerType.Upgrade)
            {
                if (ui_shop)
                {
                    ui_shop.SetActive(false);
                }
                ui_map.gameObject.SetActive(false);
                ui_upgrade.SetActive(true);
                if (null != adManager)
                {
                    adManager.showAdver(EventSource.ESEquipmentUI, string.Empty, string.Empty, string.Empty);
                }
            }
            else
            {
                Debug.LogError("GameMapUI::changeLayer() Unknow Layer or prefab is null.");
            }
        }


    }
}
