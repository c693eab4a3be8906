/*
 * Runs one battle on the player's side. Awake finds the two statues under _terrain and the status,
 * train, instruction, prop and dialog objects under this transform, gives each statue a reference
 * to this layer and the terrain, and resets SkillManager. Start loads the per-type train times
 * into SkillManager, starts the game music and the ad hook, unpauses and sets the left statue to
 * Defense. In every unpaused frame Update adds to the play time and counts down only the head of
 * SkillManager's train queue, handing the finished unit to the left statue. Gold is paid when a
 * unit is queued and refunded on cancel; endGame saves through Server once and shows the result
 * dialog, whose buttons reload this scene, open GameMap or open the shop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using stick.dao;
using stick.ui;
using stick.utils;

namespace stick
{
    /// <summary>
    /// Battle screen controller. It hands itself and the terrain to both statues, trains the
    /// player's troops through SkillManager, gives the statue its instructions and props, and
    /// runs the pause and result dialogs.
    /// </summary>
    public class GameBaseLayer : MonoBehaviour
    {
        // 训练的兵种: miner to giant
        private const int trainCount = 6;

        /// <summary>
        /// Instantiated under this object the first time the result dialog asks for the shop.
        /// </summary>
        [SerializeField]
        private GameObject _prefab_ui_shop;  // 商店ui

        /// <summary>
        /// Must be assigned before Awake runs, because Awake finds statue_left and statue_right
        /// under it.
        /// </summary>
        public Transform _terrain;           // 地形图, the statues stand on it

        /// <summary>
        /// Training, instructions and props act only on _kingLeft; _kingRight receives only the
        /// layer, the terrain and pause changes.
        /// </summary>
        private IKing _kingLeft;
        private IKing _kingRight;

        private Text _textGold;
        private Text _textSolider;
        private SkillItem[] _trainItems;
        private Text[] _propCounts;

        private DialogPause _dialogPause;
        private DialogResult _dialogResult;

        private Server _server;
        private bool _isPause;
        /// <summary>
        /// Set once by endGame; it makes later endGame calls and pause clicks do nothing.
        /// </summary>
        private bool _isEnd;
        /// <summary>
        /// Grows only while unpaused and is cut to whole seconds in endGame, so 83.9 becomes 83.
        /// </summary>
        private float _playTime;             // 本关游戏时间

        void Awake()
        {
            // Fetched first because initPropUI reads prop counts from it.
            _server = Server.getInstance();

            _kingLeft = _terrain.Find("statue_left").GetComponent<IKing>();
            _kingRight = _terrain.Find("statue_right").GetComponent<IKing>();
            _kingLeft._ui = this;
            _kingLeft._terrain = _terrain;
            _kingRight._ui = this;
            _kingRight._terrain = _terrain;

            Transform panel_status = transform.Find("panel_status");
            _textGold = panel_status.Find("text_gold").GetComponent<Text>();
            _textSolider = panel_status.Find("text_solider").GetComponent<Text>();

            // Reset before initTrainUI, which fills every text_count from SkillManager through
            // updateTrainCount.
            SkillManager.getInstance().reset();
            initTrainUI();
            initInstructionUI();
            initPropUI();

            transform.Find("btn_pause").GetComponent<Button>().onClick.AddListener(onPauseClick);
            _dialogPause = transform.Find("dialog_pause").GetComponent<DialogPause>();
            _dialogPause.addDialogListener(onPauseDialog);
            _dialogResult = transform.Find("dialog_result").GetComponent<DialogResult>();
            _dialogResult.addDialogListener(onResultDialog);
        }

        void Start()
        {
            // The train times of types 0 to 5, in that order.
            Dictionary<RoleType, train_info> infos = _server.getTrainInfo();
            // Index i holds the time of RoleType i. The dictionary indexer throws
            // KeyNotFoundException if any of the six types is missing.
            float[] times = new float[trainCount];
            for (int i = 0; i < trainCount; i++)
            {
                times[i] = infos[(RoleType)i].time;
            }
            // Set before any frame runs, because Update divides by getTrainTime for the head's
            // type.
            SkillManager.getInstance().setTrainTime(times);

            GameObject audioManager = GameObject.FindGameObjectWithTag("AudioManager");
            if (null != audioManager)
            {
                audioManager.GetComponent<AudioManager>().playBackGroundMusic(AudioManager.BGM.Game);
            }

            GameObject adManager = GameObject.FindGameObjectWithTag("AdverManager");
            if (null != adManager)
            {
                KeyValuePair<int, int> info = GameTmpConfigure.getInstance().getCurrLevelInfo();
                adManager.GetComponent<AdverManager>().enterLevelAction(info.Key, info.Value, GameTmpConfigure.getInstance().getCurrentLevelID());
            }

            // Unpauses both statues, then puts the left statue in Defense as the opening
            // instruction.
            setPause(false);
            _kingLeft.setKingStatus(Instruction.Defense);
        }

        void Update()
        {
            if (_isPause)
            {
                // Returning early here stops both the play-time count and the training countdown
                // while paused.
                return;
            }
            _playTime += Time.deltaTime;

            // Only the head of the queue trains; its shadow shows the time left.
            SkillManager manager = SkillManager.getInstance();
            TmpSkillInfo head = manager.getHead();
            for (int i = 0; i < trainCount; i++)
            {
                // Every shadow is cleared each frame so that only the head's type shows progress;
                // queued types behind it show none.
                _trainItems[i].shadow.fillAmount = 0f;
            }
            if (null != head)
            {
                head.restTime -= Time.deltaTime;
                _trainItems[head.type].shadow.fillAmount = head.restTime / manager.getTrainTime(head.type);
                if (head.restTime <= 0f)
                {
                    // The unit is added before the head is removed, and the count text is
                    // refreshed afterwards so it shows the shorter queue.
                    _kingLeft.addSoliderToKing((RoleType)head.type);
                    manager.removeHead(head.type);
                    _trainItems[head.type].shadow.fillAmount = 0f;
                    updateTrainCount(head.type);
                }
            }
        }

        public void updateGold()
        {
            _textGold.text = _kingLeft.Gold.ToString();
        }

        public void updateSolider()
        {
            _textSolider.text = _kingLeft.SoliderCount.ToString();
        }

        /// <summary>
        /// Runs once, for the first side to fall: pauses both, saves the result and shows it.
        /// </summary>
        public void endGame(bool isWin)
        {
            if (_isEnd)
            {
                return;
            }
            _isEnd = true;
            setPause(true);

            int pid = GameTmpConfigure.getInstance().getSelectedProgress();
            int levelIndex = GameTmpConfigure.getInstance().getCurrLevelInfo().Value;
            LevelConfigure level = XMLConfigure.getInstance().getLevelConfigureById(GameTmpConfigure.getInstance().getCurrentLevelID());
            // Truncated, not rounded.
            int seconds = (int)_playTime;
            // Only a win completes the level, pays level.reward in diamonds and gives one upgrade
            // point. Play time is saved either way, and a loss shows a reward of 0.
            if (isWin)
            {
                _server.completeLevel(pid, levelIndex);
                _server.updateDiamond(level.reward);
                _server.updateUpgradePoint(pid, 1);
            }
            _server.updateProgressTime(pid, seconds);
            _dialogResult.showResult(isWin, isWin ? level.str_succ : level.str_fail, isWin ? level.reward : 0, seconds);
        }

        private void setPause(bool isPause)
        {
            _isPause = isPause;
            _kingLeft.setPause(isPause);
            _kingRight.setPause(isPause);
        }

        /// <summary>
        /// Train slots btn_0 to btn_5 follow RoleType 0 to 5.
        /// </summary>
        private void initTrainUI()
        {
            Transform panel_train = transform.Find("panel_train");
            _trainItems = new SkillItem[trainCount];
            for (int i = 0; i < trainCount; i++)
            {
                Transform btn = panel_train.Find("btn_" + i);
                _trainItems[i].btnRoot = btn.GetComponent<Button>();
                _trainItems[i].shadow = btn.Find("shadow").GetComponent<Image>();
                _trainItems[i].btnCancel = btn.Find("btn_cancel").GetComponent<Button>();
                _trainItems[i].textCounts = btn.Find("text_count").GetComponent<Text>();
                _trainItems[i].shadow.fillAmount = 0f;

                // The copy gives each lambda its own value. Capturing i would leave every button
                // reading 6 after the loop, which is past the end of _trainItems.
                int type = i;
                _trainItems[i].btnRoot.onClick.AddListener(() => { onTrainClick(type); });
                _trainItems[i].btnCancel.onClick.AddListener(() => { onCancelClick(type); });
                updateTrainCount(type);
            }
        }

        private void initInstructionUI()
        {
            Transform panel_instruction = transform.Find("panel_instruction");
            panel_instruction.Find("btn_defense").GetComponent<Button>().onClick.AddListener(() => { _kingLeft.setKingStatus(Instruction.Defense); });
            panel_instruction.Find("btn_attack").GetComponent<Button>().onClick.AddListener(() => { _kingLeft.setKingStatus(Instruction.Attack); });
            panel_instruction.Find("btn_garrison").GetComponent<Button>().onClick.AddListener(() => { _kingLeft.setKingStatus(Instruction.Garrison); });
        }

        /// <summary>
        /// Prop buttons btn_0 to btn_7 follow PropType; each shows its saved count.
        /// </summary>
        private void initPropUI()
        {
            Transform panel_prop = transform.Find("panel_prop");
            // Sized by PropType.Count, so the panel needs buttons btn_0 up to btn_(Count - 1).
            _propCounts = new Text[(int)PropType.Count];
            for (int i = 0; i < _propCounts.Length; i++)
            {
                Transform btn = panel_prop.Find("btn_" + i);
                _propCounts[i] = btn.Find("text_count").GetComponent<Text>();
                _propCounts[i].text = _server.getPropCount((PropType)i).ToString();
                // Copied for the same capture reason as in initTrainUI.
                PropType type = (PropType)i;
                btn.GetComponent<Button>().onClick.AddListener(() => { onPropClick(type); });
            }
        }

        /// <summary>
        /// The price is paid when the unit is queued; the space is its weight in SoliderCount.
        /// </summary>
        private void onTrainClick(int type)
        {
            train_info info = _kingLeft.getTrainInfo((RoleType)type);
            // No gold is taken when the price is not covered; otherwise it is deducted before the
            // unit is queued.
            if (_kingLeft.Gold < info.price)
            {
                Debug.Log("Gold is not enough....");
                return;
            }
            _kingLeft.Gold -= info.price;
            updateGold();

            // The space passed to SkillManager is 2 for a Warrior, the Wizard's sonLimit from
            // Server, 4 for a Giant and 1 for every other type.
            int space = 1;
            if ((RoleType)type == RoleType.Warrior)
            {
                space = 2;
            }
            else if ((RoleType)type == RoleType.Wizard)
            {
                space = _server.getRoleBaseInfo(RoleType.Wizard).sonLimit;
            }
            else if ((RoleType)type == RoleType.Giant)
            {
                space = 4;
            }
            SkillManager.getInstance().startTrainSolider(type, space);
            updateTrainCount(type);
        }

        /// <summary>
        /// Takes back the last queued unit of the type and returns its price.
        /// </summary>
        private void onCancelClick(int type)
        {
            // Does nothing when no unit of this type is queued, so no price is refunded without a
            // matching queue entry.
            if (SkillManager.getInstance().getSameTypeCount(type) <= 0)
            {
                return;
            }
            SkillManager.getInstance().cancelTrainSolider(type);
            // The refund is the price from the king's current train info for this type.
            _kingLeft.Gold += _kingLeft.getTrainInfo((RoleType)type).price;
            updateGold();
            updateTrainCount(type);
        }

        private void updateTrainCount(int type)
        {
            _trainItems[type].textCounts.text = SkillManager.getInstance().getSameTypeCount(type).ToString();
        }

        private void onPropClick(PropType type)
        {
            // The count comes from Server; updateProp returns the new count, which is shown before
            // the prop is used.
            if (_server.getPropCount(type) <= 0)
            {
                Debug.Log("Prop is not enough....");
                return;
            }
            _propCounts[(int)type].text = _server.updateProp(type, -1).ToString();
            _kingLeft.useProp(type);
        }

        private void onPauseClick()
        {
            // Pausing is blocked once the battle has ended, because the result dialog is already
            // showing.
            if (_isEnd)
            {
                return;
            }
            setPause(true);
            _dialogPause.gameObject.SetActive(true);
        }

        private void onPauseDialog(EDialogEvent type)
        {
            switch (type)
            {
                case EDialogEvent.Resume:
                    setPause(false);
                    break;
                case EDialogEvent.Retry:
                    // Reloads the active scene by its name, which starts the battle over.
                    SceneManager.LoadScene(SceneManager.GetActiveScene().name);
                    break;
                case EDialogEvent.ReturnMap:
                    SceneManager.LoadScene("GameMap");
                    break;
            }
        }

        private void onResultDialog(EDialogEvent type)
        {
            switch (type)
            {
                case EDialogEvent.ReturnMap:
                    SceneManager.LoadScene("GameMap");
                    break;
                case EDialogEvent.Retry:
                    SceneManager.LoadScene(SceneManager.GetActiveScene().name);
                    break;
                case EDialogEvent.ShopRequest:
                    // The shop is created on first request and then found again by its name.
                    Transform _uishop = transform.Find("ui_shop");
                    // Instantiated under this transform and renamed "ui_shop", so this Find
                    // locates it on later requests and it is reactivated rather than created
                    // twice.
                    if (null == _uishop)
                    {
                        _uishop = Instantiate<GameObject>(_prefab_ui_shop, transform).transform;
                        _uishop.name = "ui_shop";
                    }
                    else
                    {
                        _uishop.gameObject.SetActive(true);
                    }
                    break;
            }
        }
    }
}
