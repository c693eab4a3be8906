/*
 * Runs the skill-upgrade screen. Awake loads the selected game progress and the per-skill levels
 * from the Server. Start lays out seven role buttons and three skill option slots, then selects
 * index 1. Selecting a button fills the slots with that role's skills, shows the role description,
 * and shows that role's model on the terrain while hiding the others; each model is created on
 * first use with its movement disabled. upgradeSkill spends one upgrade point to raise a skill up
 * to level 3, then refreshes the point label, that role's button levels and its clothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using stick.dao;
using stick.utils;
using stick.role;

namespace stick.ui
{
    public class UpgradeUI : MonoBehaviour
    {

        public Text upgrade_point; //技能点

        public RectTransform panel_skill; // 技能面板
        public RectTransform panel_btn;   // 按钮区
        public RectTransform panel_info; // 介绍

        public GameObject prefabBtn; // 按钮prefab
        public GameObject prefabSkill; // 技能prefab

        public Transform _terrain; // 地形图

        private int _currentIndex; // 当前显示的操作界面
        private Button[] btns;      // 按钮
        private Transform[] skills; // 技能
        private GameObject[] objects;// 中间界面 objects

        private AudioClient _audioClient; // 音频app


        private Server _server; // 服务器
        private game_progress _progress;
        /// <summary>
        /// Keyed by skill id. Every id returned by getSkillsByType must be present, because
        /// setCurrConfig, updateClothes and update_panel_btn index it directly and would throw
        /// KeyNotFoundException otherwise.
        /// </summary>
        private Dictionary<int, int> _upgrade_relative; // 记录 upgrade skill 额外升级数

        private void Awake()
        {
            _server = Server.getInstance();

            int pid = GameTmpConfigure.getInstance().getSelectedProgress();
            _progress = _server.getGameProgress(pid);
            _upgrade_relative = _server.getSkillLevelByPid(pid);

            // There is one slot per button index, and setCurrConfig fills the slots lazily.
            objects = new GameObject[7];
        }


        // Use this for initialization
        void Start()
        {
            // 音频componnet
            var uiAudio = GameObject.FindGameObjectWithTag("uiAudio");
            if (uiAudio)
            {
                _audioClient = uiAudio.GetComponent<AudioClient>();
            }

            upgrade_point.text = "" + _progress.upgradePoint;

            btns = new Button[7];
            skills = new Transform[3];

            Rect rect_panelbtn = panel_btn.rect;
            // 添加按钮
            for (int i = 0; i < btns.Length; i++)
            {
                GameObject btn = GameObject.Instantiate(prefabBtn, panel_btn);
                Rect rect_btn = btn.GetComponent<RectTransform>().rect;
                Vector2 vect2 = new Vector2();
                vect2.y = 0;
                // Spreads the buttons evenly across the panel width around its centre, with the
                // first and last button each half a button in from the panel edge. Example: a
                // 700-wide panel with 100-wide buttons gives a step of 600 / 6 = 100, so x runs
                // -300, -200, … up to 300.
                vect2.x = -rect_panelbtn.width / 2 + rect_btn.width / 2 + (rect_panelbtn.width - rect_btn.width) / (btns.Length - 1) * i;
                btn.GetComponent<RectTransform>().anchoredPosition = vect2;

                btns[i] = btn.GetComponent<Button>(); // 赋值
                btns[i].GetComponent<UpgradeBtnItem>().setFlag(i);

                // This runs before later buttons exist. That works because update_panel_btn only
                // touches btns[type_to_index(type)], which is i here, since the two mappings are
                // inverse over 0–6.
                update_panel_btn(index_to_type(i));

                // Copies the loop variable so that each listener captures its own index instead of
                // the single i shared by every iteration of a for loop.
                int index = i;
                btns[i].onClick.AddListener(() => onBtnSelected(index));
            }


            Rect rect_panelskill = panel_skill.rect;
            for (int i = 0; i < skills.Length; i++)
            {
                GameObject option = GameObject.Instantiate(prefabSkill, panel_skill);
                Rect rect_option = option.GetComponent<RectTransform>().rect;//RecTransform -> Rect
                Vector2 vect2 = new Vector2();
                vect2.x = 0;
                // Stacks the options from the top edge downward. Example: a panel 300 high with
                // options 80 high gives a step of 220 / 2 = 110, so y = 110, 0, -110.
                vect2.y = rect_panelskill.height / 2 - rect_option.height / 2 - (rect_panelskill.height - rect_option.height) / (skills.Length - 1) * i;
                option.GetComponent<RectTransform>().anchoredPosition = vect2;

                skills[i] = option.GetComponent<Transform>();
                // 赋值 delegate 对象
                skills[i].GetComponent<UpgradeOptionItem>()._delegate = this;
            }

            //初始化默认配置
            setCurrConfig(1);
        }

        /// <summary>
        /// Switches the screen to button index, which must be in 0–6 to match btns, objects and
        /// prefab_names. Only the chosen button is disabled here; onBtnSelected re-enables the
        /// others.
        /// </summary>
        private void setCurrConfig(int index)
        {
            _currentIndex = index;
            btns[index].interactable = false;

            RoleType type = index_to_type(index);
            List<upgrade_info> list = _server.getSkillsByType(type);
            for (int i = 0; i < skills.Length; i++)
            {
                // A role with fewer than three skills leaves the remaining slots hidden, and
                // skills beyond the third are not shown.
                if (i < list.Count)
                {
                    skills[i].gameObject.SetActive(true);
                    skills[i].GetComponent<UpgradeOptionItem>().setInfo(index_to_type(_currentIndex), list[i].id, list[i].name, list[i].desc, _upgrade_relative[list[i].id]);

                }
                else
                {
                    skills[i].gameObject.SetActive(false);
                }
            }

            // 角色信息
            RoleBaseInfo role_base =  _server.getRoleBaseInfo(index_to_type(index));
            Text info_text= panel_info.Find("text_content").GetComponent<Text>();
            info_text.text = role_base.role_desc;

            // Looked up by button index, so the order must match index_to_type.
            string[] prefab_names = {"miner", "swordsman", "archer", "warrior", "wizard", "archer","statue_normal"};// 对应Prefab 名

            GameObject obj_cur = objects[index];
            // A model is created once per index and then reused, so revisiting a role only toggles
            // its visibility.
            if (null == obj_cur)
            {
                GameObject resourcePrefab = Resources.Load<GameObject>("Prefabs/" + prefab_names[index]);
                obj_cur = GameObject.Instantiate(resourcePrefab, _terrain);
                objects[index] = obj_cur;
                obj_cur.transform.position = new Vector3(0.05f, 0, -0.5f);

                var role = obj_cur.GetComponent<IRole>();
                if (null != role)
                {
                    role.enabled = false; // 禁用role 行走功能
                }
            }


            // Only the current index's model stays active; slots that have not been created yet
            // are still null and are skipped.
            for (int i = 0; i < objects.Length; i++)
            {
                if (null != objects[i])
                {
                    objects[i].SetActive(i == index);
                }
            }

            // 更新Cloth
            updateClothes(index);

        }

        /// <summary>
        /// Sums the current levels of all the role's skills and passes that sum to
        /// compute_role_level, together with the maximum possible total of three levels per skill.
        /// The result is cast to ChangeClothes.Level for both body and weapon. Example: three
        /// skills at levels 2, 1 and 0 give 3 out of a maximum of 9.
        /// </summary>
        private void updateClothes(int index)
        {
            List<upgrade_info> list = _server.getSkillsByType(index_to_type(index));
            int level = 0;
            foreach (upgrade_info info in list)
            {
                level += _upgrade_relative[info.id];
            }

            int levelScale = _server.compute_role_level(level, (list.Count )* 3);
            ChangeClothes changeClothes = objects[index].GetComponent<ChangeClothes>();
            // A model without a ChangeClothes component keeps its current look.
            if (changeClothes)
            {
                changeClothes.setBodyLevel((ChangeClothes.Level)levelScale);
                changeClothes.setWeaponLevel((ChangeClothes.Level)levelScale);
            }
        }

        /// <summary>
        /// Makes every button clickable except idx, then reconfigures the screen for idx.
        /// </summary>
        private void onBtnSelected(int idx)
        {
            // _audioClient stays null if no object tagged uiAudio exists, and then clicks play no sound.
            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
            for (int i = 0; i < btns.Length; i++)
            {
                // 触控可用状态
                btns[i].interactable = !(i == idx);
                // 显示/隐藏 界面
                if (idx == i)
                {
                    setCurrConfig(i);
                }
            }
        }

        public void onBtnOkClick()
        {
            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
            // Needs a GameMapUI on the main camera; without one GetComponent returns null and this
            // call throws.
            Camera.main.GetComponent<GameMapUI>().changeLayer(GameMapUI.LayerType.Map);
        }

        /// <summary>
        /// 提升技能等级
        /// </summary>
        /// <param name="type">角色类型</param>
        /// <param name="skill_id">技能ID</param>
        public bool upgradeSkill(RoleType type, int skill_id)
        {
            // Returns true only when a point was spent. That needs at least one upgrade point and
            // a known skill below level 3. The local level is raised first, then the Server is
            // told to raise the stored level and deduct one point.
            if (_audioClient) _audioClient.playEffect("musics/effect_btn_click");
            bool ret = false;
            // With no points left, nothing changes and false is returned.
            if (_progress.upgradePoint <= 0)
            {
                ret = false;
            }
            else if (_upgrade_relative.ContainsKey(skill_id) && _upgrade_relative[skill_id] < 3)
            {
                _upgrade_relative[skill_id] = _upgrade_relative[skill_id] + 1;
                _server.upgradeSkill(_progress.id, skill_id);
                _server.updateUpgradePoint(_progress.id, -1);
                ret = true;
                // The label is refreshed from _progress.upgradePoint after the server call.
                upgrade_point.text = "" + _progress.upgradePoint;

                // Refreshes the level display on the upgraded role's button, then that role
                // model's clothes.
                update_panel_btn(type);

                updateClothes(type_to_index(type));
            }
            else
            {
                Debug.LogErrorFormat("Don't exists key {0}", skill_id);
                ret = false;
            }
            return ret;
        }


        /// <summary>
        /// 升级btn  显示面板
        /// </summary>
        /// <param name="type"></param>
        private void update_panel_btn(RoleType type)
        {
            // Collects the role's skill levels in the server's list order and hands them to that
            // role's button to display.
            List<upgrade_info> list = _server.getSkillsByType(type);
            int[] array = new int[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                array[i] = _upgrade_relative[list[i].id];
            }

            int idx = type_to_index(type);
            btns[idx].GetComponent<UpgradeBtnItem>().setLevel(array);
        }


        /// <summary>
        /// Indices 0–4 cast straight to RoleType, while 5 and 6 skip two enum values and become 7
        /// and 8. Any other index logs an error and returns RoleType.None.
        /// </summary>
        private RoleType index_to_type(int index)
        {
            RoleType ret = RoleType.None;
            switch (index)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                    ret = (RoleType)index; break;
                case 5:
                case 6:
                    ret = (RoleType)(index + 2); break; // 5 --> archer_castle; 6 --> castle
                default:
                    Debug.LogErrorFormat("Unknow index{0}..", index); break;
            }
            return ret;
        }

        /// <summary>
        /// Inverse of index_to_type; for example, enum value 8 gives index 6. Any unlisted type
        /// logs an error and returns -1, so callers that index btns or objects with it would throw.
        /// </summary>
        private int type_to_index(RoleType type)
        {
            int ret = -1;
            switch (type)
            {
                case RoleType.Miner:
                case RoleType.Swordsman:
                case RoleType.Archer:
                case RoleType.Warrior:
                case RoleType.Wizard:
                    ret = (int)type; break;
                case RoleType.Archer_Castle:  //5 archer_castle
                case RoleType.Castle: //6 castle
                    ret = (int)type - 2; break;
                default:
                    Debug.LogErrorFormat("Unknow type {0}...", (int)type);
                    break;
            }
            return ret;
        }

    }
}
