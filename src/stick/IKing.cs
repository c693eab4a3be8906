/*
 * Runs one side of a stick-figure battle around a statue (the king): its gold, its hit points and
 * the army it spawns, and where each unit moves and what it attacks. Awake reads server tables,
 * and Start sets up the health bar, the gold-mine order, the starting gold and the subclass
 * through Initialize. While unpaused, Update adds gold every ten seconds, steers the army by the
 * current Instruction every half second, and applies damage-over-time each second. Spawns and
 * deaths keep _soliders, the SoliderQueue line-up and the per-column sorted arrays in step.
 * Targeting is mutual: each king's states ask the opposing king for its frontmost unit through
 * getFirstAim and getFirstAI.
 */
using stick.dao;
using stick.role;
using UnityEngine;
using System;
using System.Collections;
using stick.utils;
using System.Collections.Generic;
using stick.weapon;

namespace stick
{
    /// <summary>
    /// Abstract statue component; a subclass supplies Initialize, run once at the end of Start, and
    /// KingUpdate, run every unpaused frame. It takes hits through IBeAttack.beAttack.
    /// </summary>
    public abstract class IKing : MonoBehaviour, IBeAttack
    {
        [Header("雕像是否在左侧")]
        public bool isLeft = false;
        [HideInInspector]
        public Transform _terrain = null;
        [HideInInspector]
        public GameBaseLayer _ui = null;

        #region 特效资源 
        [SerializeField]
        GameObject prefabBloodStrip = null;
        [SerializeField]
        GameObject prefabGoldEffect = null;
        [SerializeField]
        GameObject prefabBroken = null;
        /// <summary>
        /// Created on the first hit in beAttack and reused afterwards.
        /// </summary>
        protected ParticleSystem _instanceBroken = null;
        [SerializeField]
        GameObject prefabDie = null;
        [SerializeField]
        GameObject prefabArrow = null;

        /// <summary>
        /// Pool of gold particle effects; addGold reuses the front entry when it has stopped
        /// playing, and OnDestroy destroys the whole pool.
        /// </summary>
        dsa.Queue<ParticleSystem> _goldEffects = null;

        #endregion

        #region 服务器数据接口
        /// <summary>
        /// Skill id to level; getSkillLevel and initKingInfo read it, and initKingInfo indexes it
        /// directly, so each castle skill id must be present there.
        /// </summary>
        protected Dictionary<int, int> _skillLevels;
        protected Dictionary<RoleType, train_info> _train_info = null;
        /// <summary>
        /// Seeded in the constructor with the current UTC millisecond, so only 1000 seeds are
        /// possible; used for arrow spread in shotArrow.
        /// </summary>
        protected System.Random _random = null;
        #endregion

        #region 自己的数据
        /// <summary>
        /// Spent elsewhere; raised by addGold, both by miners and by the ten-second income in
        /// Update.
        /// </summary>
        public int Gold { get; set; }

        /** 
         * 场上士兵数量，城主不计数，巨人为4
         **/
        public int SoliderCount
        {
            get
            {
                // Weighted headcount: miners, archers and swordsmen count 1, warriors 2, giants 4,
                // and wizards count the first wizard's SonLimit each; castle archers and wizard
                // sons are not counted. Example: 3 miners, 2 warriors and 1 giant give 3 + 4 + 4 =
                // 11.
                int count = 0;
                count += _soliders[RoleType.Miner].Count;
                count += _soliders[RoleType.Archer].Count;
                count += _soliders[RoleType.Swordsman].Count;
                count += _soliders[RoleType.Warrior].Count * 2;
                if (_soliders[RoleType.Wizard].Count > 0)
                    count += _soliders[RoleType.Wizard][0].SonLimit * _soliders[RoleType.Wizard].Count;
                count += _soliders[RoleType.Giant].Count * 4;
                return count;
            }
        }

        /** 
         * 获取特定技能等级, used by IRole...
         **/
        public int getSkillLevel(int skill_id)
        {
            // Unknown skill ids log an error and count as level 0, not as a thrown exception.
            if (!_skillLevels.ContainsKey(skill_id))
            {
                Debug.LogErrorFormat("IKing:getSkillLevel({0}), unknow...set default 0...", skill_id);
                return 0;
            }
            return _skillLevels[skill_id];
        }

        /// <summary>
        /// Kept at 1.0 until initKingInfo sets the real value; the setter also updates blood_strip,
        /// so the strip must already exist.
        /// </summary>
        private float _total_hp = 1.0f;
        /** 
         * 总血量
         **/
        public float TotalHP
        {
            get
            {
                return _total_hp;
            }
            set
            {
                _total_hp = value;
                this.blood_strip.setHpAmount(_total_hp);
            }
        }

        private float _curr_hp = 1.0f;
        /** 
         * 当前血量，会触发UI:o
         **/
        public float CurrHP
        {
            get
            {
                return _curr_hp;
            }
            set
            {
                // Negative results clamp to 0. Every assignment that leaves HP at zero calls
                // endGame with the opposite of isLeft, and not only the first one; without _ui it
                // just stays at zero.
                _curr_hp = (value <= 0f) ? 0f : value;
                this.blood_strip.setCurrHP(_curr_hp);
                if (null != _ui && _curr_hp <= 0f)
                {
                    _ui.endGame(!isLeft);
                }
            }
        }

        /** 
         * 产金量
         **/
        public int GoldRate { get; set; }

        /** 
         * 当前雕像生命值条
         **/
        public BloodStrip blood_strip { get; set; }

        public void addDebuff(Debuff buff)
        {
        }

        public void removeDebuff(Debuff dbuff)
        {
        }
        #endregion

        #region 初始化城堡属性/状态
        /// <summary>
        /// Scales base castle HP and gold rate by the castle skills. percentHp starts at 1.0 and
        /// gains hp times level per skill, so base hp 1000 with one skill of hp 0.1 at level 2
        /// gives 1000 * 1.2 = 1200. Needs Awake to have set _server and _kingBaseInfo and the
        /// health bar from Start to exist.
        /// </summary>
        internal void initKingInfo()
        {
            var percentHp = 1.0f;
            var totalPopulation = 0;
            foreach (var id in _kingBaseInfo.skills_id)
            {
                var skillInfo = _server.getSkillById(id);
                percentHp += (skillInfo.hp * _skillLevels[id]);
                totalPopulation += (skillInfo.limit * _skillLevels[id]);
            }

            this.TotalHP = _kingBaseInfo.hp * percentHp;
            // The rate is the castle sonLimit plus each skill's limit times its level; Update pays
            // GoldRate * 10 every ten seconds.
            this.GoldRate = _kingBaseInfo.sonLimit + totalPopulation;

        }
        #endregion
        /// <summary>
        /// Incremented on every spawn, so every unit this king creates gets a distinct
        /// SerializationId, which soliderDied uses to find it.
        /// </summary>
        protected int baseSerialNumber = 0;
        private const int columnCount = 4;                          // 经过底层修改，这里固定为 4
        private const int rowCount = 18;                            // 保证chip巨兵能生产出来
        public Instruction _currInstruction;
        /// <summary>
        /// One list per RoleType from Miner up to but not including None, filled in the
        /// constructor, so indexing any of those types never misses a key.
        /// </summary>
        protected Dictionary<RoleType, List<IRole>> _soliders = null;
        protected IKing enemyKing = null;
        /// <summary>
        /// Z band of the formation, set in Start to begin at -11 and span 7 units; lineUpAI and
        /// statusGarrison spread columns across it.
        /// </summary>
        protected QueueZRect _rect;

        #region 敌我判定线...战前、防守、进攻、驻守...
        // 雕像双方不能进入的界线 x >= absGarrisonLine
        protected const float absGarrisonLine = 41f;
        // 防守队形的位置
        protected float defenseLine = 16;
        // 驻守的位置
        protected float garrisonLine = 42;
        #endregion

        #region 排序结果
        /// <summary>
        /// Row and column grid of living units; sortSolider reads it column by column.
        /// </summary>
        protected SoliderQueue _soliderLineUp = null;
        /// <summary>
        /// Frontmost unit across all column heads, refreshed by sortSolider and read unsorted by
        /// getFirstAI; null when no column has a unit.
        /// </summary>
        protected Transform _soliderHead = null;
        /** 列->排序 (有序)**/
        protected IRole[][] _sortedSoliders = null;
        /** 排序好的矿工**/
        protected List<IRole> _sortedMiner = new List<IRole>();
        /// <summary>
        /// Mines ordered in Start so index 0 is the one furthest back from this side's front.
        /// </summary>
        protected GameObject[] goldMines = null;
        #endregion

        #region 状态休眠计时器
        /**
         * 每隔0.5没1帧刷新内容
         **/
        const float _IntervalUpdate = 0.5f;
        /// <summary>
        /// Each elapsed timer builds up in Update only while unpaused; sortSolider compares
        /// _elapseSort with its interval.
        /// </summary>
        float _elapseUpdate = 0f;
        /** 
         * 每隔0.8秒将可攻击的目标进行排序
         **/
        const float _IntervalSort = 0.8f;
        float _elapseSort = 0f;
        /** 
         * 每隔1秒更新一次debuff时间
         **/
        const float _IntervalDebuff = 1f;
        float _elapseDebuff = 0f;
        /** 
         * 每隔10秒生产一次黄金
         **/
        const int _IntervalGold = 10;
        float _elapseGold = 0f;
        #endregion

        #region 排序接口
        /** 
         * 比较Role的位置
         **/
        private CompareRolePos _roleComparer = new CompareRolePos();
        /// <summary>
        /// Orders units so index 0 is the one furthest toward the enemy: for the left side larger x
        /// sorts first, for the right side smaller x. The side comes from x's king, so both units
        /// must belong to one king.
        /// </summary>
        private class CompareRolePos : IComparer<IRole>
        {
            public CompareRolePos()
            {

            }
            public int Compare(IRole x, IRole y)
            {
                bool isLeft = x._king.isLeft;
                if (x.transform.position.x > y.transform.position.x)
                {
                    return isLeft ? -1 : 1;
                }
                else if (x.transform.position.x < y.transform.position.x)
                {
                    return isLeft ? 1 : -1;
                }
                else
                {
                    return 0;
                }
            }
        }
        #endregion

        //游戏是否已经暂停
        private bool _isPause = true;
        /// <summary>
        /// Stores the flag for Update and for later spawns, and passes it to every unit in every
        /// role list.
        /// </summary>
        public void setPause(bool isPause)
        {
            _isPause = isPause;
            foreach (var type in _soliders.Keys)
            {
                foreach (var role in _soliders[type]) // 自己的矿工包含城主
                {
                    role.setPause(isPause);
                }
            }
        }

        /// <summary>
        /// Starts paused and builds the empty containers: one list per role, a 4 by 25 sorted grid
        /// and a gold-effect pool that starts at capacity 50.
        /// </summary>
        protected IKing()
        {
            _isPause = true;

            _soliders = new Dictionary<RoleType, List<IRole>>();
            for (byte i = (byte)RoleType.Miner; i < (byte)RoleType.None; i++)
            {
                _soliders.Add((RoleType)i, new List<IRole>());
            }
            _soliderLineUp = new SoliderQueue();
            _sortedSoliders = new IRole[columnCount][];
            for (int i = 0; i < _sortedSoliders.Length; i++)
            {
                // Each column holds up to 25 units after compaction; sortSolider writes entries by
                // count, so a column with more units than this overflows the array.
                _sortedSoliders[i] = new IRole[25];
                for (int j = 0; j < _sortedSoliders[i].Length; j++)
                {
                    _sortedSoliders[i][j] = null;
                }
            }
            _debuff_list = new List<Debuff>();
            _goldEffects = new dsa.Queue<ParticleSystem>(50);
            _random = new System.Random(DateTime.UtcNow.Millisecond);
        }
        /// <summary>
        /// Called at the end of Start, after gold, mines and lines are ready.
        /// </summary>
        protected abstract void Initialize();
        protected Server _server = null;
        protected RoleBaseInfo _kingBaseInfo = null;
        /// <summary>
        /// Runs before Start, so server data is ready for Start and for initKingInfo.
        /// </summary>
        void Awake()
        {
            _server = Server.getInstance();
            _train_info = Server.getInstance().getTrainInfo();
            _kingBaseInfo = Server.getInstance().getRoleBaseInfo(RoleType.Castle);
        }
        void Start()
        {
            initBloodStrip();
            // Lines are written for the right side at positive x and mirrored for the left side,
            // so defenseLine becomes -16 and garrisonLine becomes -42 there.
            if (isLeft)
            {
                defenseLine = -defenseLine;
                garrisonLine = -garrisonLine;
            }

            goldMines = GameObject.FindGameObjectsWithTag("GoldMine");
            var levelID = GameTmpConfigure.getInstance().getCurrentLevelID();
            var level = XMLConfigure.getInstance().getLevelConfigureById(levelID);
            // When the level's statueType is -1, only mines with negative x stay in play and the
            // others are deactivated.
            if (null != level && level.statueType == -1)
            {
                List<GameObject> keptMines = new List<GameObject>();
                foreach (var goldMine in goldMines)
                {
                    if (goldMine.transform.position.x < 0)
                        keptMines.Add(goldMine);
                    else
                        goldMine.SetActive(false);
                }
                goldMines = keptMines.ToArray();
            }
            // Pairwise swap sort: ascending x for the left side, descending for the right side, so
            // index 0 is the mine furthest back as aIsFrontb defines front.
            for (int i = 0; i < goldMines.Length; ++i)
                for (int j = i + 1; j < goldMines.Length; ++j)
                {
                    if (isLeft)
                    {
                        if (goldMines[i].transform.position.x > goldMines[j].transform.position.x)
                        {
                            GameObject tmp = goldMines[i];
                            goldMines[i] = goldMines[j];
                            goldMines[j] = tmp;
                        }
                    }
                    else
                    {
                        if (goldMines[i].transform.position.x < goldMines[j].transform.position.x)
                        {
                            GameObject tmp = goldMines[i];
                            goldMines[i] = goldMines[j];
                            goldMines[j] = tmp;
                        }
                    }
                }

            _rect.z = -11;
            _rect.zLen = 7;
            // Starting gold depends on the current level and on the side.
            this.Gold = Server.getInstance().getInitGold(GameTmpConfigure.getInstance().getCurrentLevelID(), this.isLeft);
            _ui.updateGold();
            Initialize();
        }

        /// <summary>
        /// Adds gold, shows a gold particle at pos, plays the miner sound and shows the amount on
        /// the health bar. Only the left side refreshes the gold UI here.
        /// </summary>
        public void addGold(int gold, Vector3 pos)
        {
            this.Gold += gold;
            if (isLeft)
            {
                _ui.updateGold();
            }
            ParticleSystem goldEffect = null;
            // Only the front entry is checked for reuse; when it is still playing a new effect is
            // instantiated and appended, so the pool grows while effects overlap.
            if (!_goldEffects.empty() && !_goldEffects.front().isPlaying)
            {
                goldEffect = _goldEffects.front();
            }
            else
            {
                goldEffect = GameObject.Instantiate(prefabGoldEffect, this.transform.parent).GetComponent<ParticleSystem>();
                _goldEffects.enqueue(goldEffect);
            }
            goldEffect.transform.position = pos;
            goldEffect.Play();
            GetComponent<AudioClient>().playEffect("musics/effect_miner_put");
            blood_strip.showGold(gold);
        }

        /// <summary>
        /// Any instruction other than Attack pulls castle archers back to defenseLine, each keeping
        /// its z.
        /// </summary>
        public void setKingStatus(Instruction instruction)
        {
            _currInstruction = instruction;
            if (_currInstruction != Instruction.Attack)
            {
                Vector3 pos;
                pos.y = 0;
                foreach (var archer in _soliders[RoleType.Archer_Castle])
                {
                    pos.x = defenseLine;
                    pos.z = archer.transform.position.z;
                    archer.MoveTo(pos);
                }
            }
        }

        /** 
         * 在兵营内插入一个士兵...如果实际产量已经超过了现有的资源，则不插入，返回null
         * 敌方不受时间制约...
         * 其实只要数量不做极端操作就不会出现队列溢出情况，因为会被服务器现实所限制。
         **/
        public IRole addSoliderToKing(RoleType type, bool isMax = false)
        {
            // Wizard sons share the swordsman prefab and castle archers share the archer prefab;
            // their roles differ only by the assigned _role_type and base info.
            GameObject asset = null;
            switch (type)
            {
                case RoleType.Miner:
                    asset = Resources.Load<GameObject>("Prefabs/miner");
                    break;
                case RoleType.Swordsman:
                case RoleType.Wizard_son:
                    asset = Resources.Load<GameObject>("Prefabs/swordsman");
                    break;
                case RoleType.Archer:
                case RoleType.Archer_Castle:
                    asset = Resources.Load<GameObject>("Prefabs/archer");
                    break;
                case RoleType.Warrior:
                    asset = Resources.Load<GameObject>("Prefabs/warrior");
                    break;
                case RoleType.Wizard:
                    asset = Resources.Load<GameObject>("Prefabs/wizard");
                    break;
                case RoleType.Giant:
                    asset = Resources.Load<GameObject>("Prefabs/giant");
                    break;
                default:
                    Debug.LogErrorFormat("IKing::addSoliderToKing() unknow type: {0}", type);
                    break;
            }
            // An unknown type leaves asset null, logs an error and returns null without
            // registering anything.
            if (null != asset)
            {
                var go = GameObject.Instantiate(asset, _terrain);
                string layerName = null; 
                // Castle archers get their own layer on both sides; other units use "Mine" on the
                // left and "Enemy" on the right.
                if ( type == RoleType.Archer_Castle)
                {
                    layerName = "ArcherCastle";
                }
                else
                {
                    layerName = isLeft ? "Mine" : "Enemy";
                }
                go.layer = LayerMask.NameToLayer(layerName);

                IRole role = go.GetComponent<IRole>();
                role._role_type = type;
                role._role_baseinfo = _server.getRoleBaseInfo(type);
                foreach (var skill_id in role._role_baseinfo.skills_id)
                {
                    // isMax spawns at skill level 3 in every skill; otherwise each skill uses this
                    // king's level, or 0 when unknown.
                    role.addSkillLevel(skill_id, isMax ? 3 : this.getSkillLevel(skill_id));
                }
                role._king = this;
                role._enemyKing = enemyKing;
                // The unit inherits the king's current pause state, so units spawned during a
                // pause stay still.
                role.SerializationId = baseSerialNumber++;
                role.setPause(this._isPause);

                string matPath = isLeft ? "Textures/body_black" : "Textures/body_red";
                Material mat = Resources.Load<Material>(matPath);

                go.transform.Find("Sphere001").GetComponent<SkinnedMeshRenderer>().material = mat;
                // Spawn positions come from the prefab for the left side; the right side mirrors
                // x.
                if (!isLeft)
                {
                    var pos = go.transform.position;
                    pos.x = -pos.x;
                    go.transform.position = pos;
                }
                // Registration order matters: the role list, the miner list and the line-up must
                // all hold the unit before the forced sort and the UI refresh read them.
                _soliders[type].Add(role);
                if (type == RoleType.Miner)
                {
                    this._sortedMiner.Add(role);
                }
                _soliderLineUp.addSolider(role);
                sortSolider(true);
                _ui.updateSolider();

                // Outfit tier comes from the summed skill levels of this role against a maximum of
                // three per skill; for example 4 skills at levels 3, 2, 2, 1 give 8 out of 12 for
                // compute_role_level.
                ChangeClothes clothes = role.GetComponent<ChangeClothes>();
                if (null != clothes)
                {
                    var skills = _server.getSkillsByType(type);
                    int curLevel = 0;
                    foreach (var skill in skills)
                    {
                        curLevel += role.getSkillLevel(skill.id);
                    }
                    int level = _server.compute_role_level(curLevel, skills.Count * 3); // 3 is MaxSkillLevel
                    clothes.type = type;
                    clothes.setBodyLevel((ChangeClothes.Level)level);
                    clothes.setWeaponLevel((ChangeClothes.Level)level);
                }
                return role;
            }
            else
            {
                Debug.LogErrorFormat("IKing::addSoliderToKing() instantiate error: {0}", type);
            }
            return null;
        }

        /** 
         * 判断a是否在b的前方
         **/
        private bool aIsFrontb(Transform a, Transform b)
        {
            // Front means toward the enemy: higher x for the left side and lower x for the right.
            // Equal x counts as in front only for the right side.
            if (a.position.x > b.position.x)
            {
                return isLeft ? true : false;
            }
            else
            {
                return isLeft ? false : true;
            }
        }

        /** 
         * 获取第"column"列的第一个目标
         **/
        public Transform getFirstAim(int column)
        {
            // Sorting here is throttled; it only resorts once _elapseSort has reached its
            // interval.
            sortSolider();

            // Steps one column right or left with wraparound over the 4 columns.
            Func<int, bool, int> getCol = (int x, bool increaseRight) => {
                if (increaseRight)
                {
                    return (x + 1 + columnCount) % columnCount;
                }
                else
                {
                    return (x - 1 + columnCount) % columnCount;
                }
            };

            bool hasSolider = false;
            int _column = column;
            // Columns 0 and 1 search rightward and columns 2 and 3 leftward. Example: column 3
            // checks 3, 2, 1, 0; column 1 checks 1, 2, 3, 0.
            bool isLCol = _column < (columnCount - _column);
            // Stops at the first column whose head slot is filled, or after visiting all four and
            // returning to the start column.
            do
            {
                if (null != _sortedSoliders[_column][0])
                {
                    hasSolider = true;
                    break;
                }
                _column = getCol(_column, isLCol);
            } while (column != _column);

            // With no units in any column the statue itself is the target.
            if (!hasSolider)
            {
                return this.transform;
            }
            var retTrans = _sortedSoliders[_column][0].transform;
            var retRole = _sortedSoliders[_column][0];
            var firstMiner = _sortedMiner.Count > 0 ? _sortedMiner[0] : null;
            // retRole ends as the frontmost head over all columns, while retTrans is still the
            // head of the chosen column.
            for (int i = 0; i < columnCount; ++i)
            {
                if (null != _sortedSoliders[i][0] && aIsFrontb(_sortedSoliders[i][0].transform, retRole.transform))
                {
                    retRole = _sortedSoliders[i][0];
                }
            }
            // The column's own head is kept unless the overall front unit is more than 3 units
            // away in x, in which case the front unit is targeted.
            if (System.Math.Abs(retTrans.position.x - retRole.transform.position.x) > 3f)
            {
                // 根据列随机攻击的时候，屠龙攻击所有列...故该情况下需要强制从精兵攻击...
                retTrans = retRole.transform;
            }
            // 如果有矿工且矿工在对面...
            if (null != firstMiner && aIsFrontb(firstMiner.transform, retTrans))
            {
                // A miner further forward replaces the target only when it is more than 4 units
                // ahead in x.
                if (System.Math.Abs(firstMiner.transform.position.x - retTrans.position.x) > 4f)
                    retTrans = firstMiner.transform;
            }
            // Targets beyond the line at |x| 41 fall back to the statue transform.
            if (System.Math.Abs(retTrans.position.x) > absGarrisonLine)
                retTrans = this.transform;
            return retTrans;
        }

        /** x行y列的士兵**/
        void sortSolider(bool forceUpdate = false)
        {
            // Only a forced call bypasses the throttle; spawn and death handlers force it so the
            // grid always reflects membership changes.
            if (_elapseSort < _IntervalSort && !forceUpdate)
                return;
            for (int col = 0; col < _sortedSoliders.Length; col++)
            {
                // Each column is cleared, refilled with its non-null line-up entries packed at the
                // start, and only that filled prefix is sorted, so slot 0 is the column's front
                // unit and the first null marks the end.
                System.Array.Clear(_sortedSoliders[col], 0, _sortedSoliders[col].Length);
                int index = 0;
                for (int row = 0; row < _soliderLineUp.RowCount; row++)
                {
                    var role = _soliderLineUp.at(row, col);
                    if (null != role)
                    {
                        _sortedSoliders[col][index] = _soliderLineUp.at(row, col);
                        index++;
                    }
                }
                System.Array.Sort(_sortedSoliders[col], 0, index, _roleComparer);
            }
            // Miners are kept outside the grid and sorted separately so _sortedMiner[0] is the
            // front miner.
            _sortedMiner.Sort(_roleComparer);
            // Picks the frontmost of the four column heads, starting from column 0 and replacing
            // it whenever another head is in front.
            IRole soliderFirst = _sortedSoliders[0][0];
            for (int col = 0; col < _sortedSoliders.Length; col++)
            {
                if (null != _sortedSoliders[col][0])
                {
                    if (null == soliderFirst)
                    {
                        soliderFirst = _sortedSoliders[col][0];
                    }
                    else if (aIsFrontb(_sortedSoliders[col][0].transform, soliderFirst.transform))
                    {
                        soliderFirst = _sortedSoliders[col][0];
                    }
                }
            }
            if (null != soliderFirst)
            {
                _soliderHead = soliderFirst.transform;
            }
            else
            {
                _soliderHead = null;
            }
        }

        /// <summary>
        /// 获取当前AI的状态下第一个目标
        /// </summary>
        /// <returns></returns>
        public Transform getFirstAI()
        {
            // Uses the head cached by the last sort. Without soldiers, a miner in front of the
            // statue is chosen, else the statue; with soldiers, a miner is chosen only when it is
            // ahead of the head.
            Transform retTrans = _soliderHead;
            if (retTrans == null)
            {
                if (_sortedMiner.Count > 0 && aIsFrontb(_sortedMiner[0].transform, transform))
                {
                    retTrans = _sortedMiner[0].transform;
                }
                else
                {
                    retTrans = this.transform;
                }
            }
            else if (_sortedMiner.Count > 0 && aIsFrontb(_sortedMiner[0].transform, retTrans))
            {
                retTrans = _sortedMiner[0].transform;
            }
            // Anything past the line at |x| 41 is replaced by the statue transform.
            if (System.Math.Abs(retTrans.position.x) > absGarrisonLine)
                retTrans = this.transform;
            return retTrans;
        }

        /// <summary>
        /// 当前AI的位置，选取街新的距离..
        /// </summary>
        private void lineUpAI()
        {
            // direct is +1 on the left, so rows step back toward negative x, and -1 on the right.
            int direct = isLeft ? 1 : -1;
            Vector3 pos;
            pos.y = 0f;
            for (int i = 0; i < _soliderLineUp.RowCount; ++i)
            {
                // Row i stands 0.75 units behind row i-1, starting at defenseLine.
                pos.x = defenseLine - i * 0.75f * direct;
                int count = _soliderLineUp.columnSize(i);
                if (count <= 0)
                    continue;
                // Centers a row's units in the z band: with zLen 7 and z -11, two units start at 3
                // * 0.875 = 2.625 and sit at -8.375 and -6.625, and four sit at -10.125 through
                // -4.875, both centered on -7.5.
                float intervalStart = (columnCount - count + 1) * (_rect.zLen / (columnCount * 2));
                float interval = _rect.zLen / columnCount;
                for (int j = 0; j < count; j++)
                {
                    pos.z = intervalStart + _rect.z + interval * j;
                    _soliderLineUp.at(i, j).MoveTo(pos);
                }
            }
        }


        /// <summary>
        /// 防守状态, 无路可退.
        /// </summary>
        void statusDefense()
        {
            /* 
             * 检测是否需要攻击矿石，所有的矿工都设置为需要攻击
             * 没有攻击的为0...
             * 矿石不会重生...
             */
            int gap = (_soliders[RoleType.Miner].Count + goldMines.Length - 1) / goldMines.Length;
            // Miners are split into blocks of gap, at least 2, by rounding up miners divided by
            // mines. Example: 5 miners and 3 mines give gap 2, so miners 0 and 1 work mine 0, 2
            // and 3 mine 1, and 4 mine 2.
            if (gap < 2)
                gap = 2;
            for (int i = 0; i < _soliders[RoleType.Miner].Count; i++)
            {
                _soliders[RoleType.Miner][i].Attack(goldMines[i / gap].transform);
            }


            /* 
             * 第一步检测是否需要更换全体的队形
             */
            Transform enemyFirst = enemyKing.getFirstAI();
            float distance = System.Math.Abs(enemyFirst.position.x - defenseLine);
            // While the enemy front is more than 22 units from defenseLine the army holds
            // formation; closer than that, units engage.
            if (distance > 22)
            {
                lineUpAI();
            }
            else
            {
                /* 
                 * 排序按照
                 * （前锋--》非弓箭手）==》后置位置
                 *     弓箭手             前置位置对应非弓箭手
                 * 
                 */
                for (int col = 0; col < _sortedSoliders.Length; col++)
                {
                    // Columns are mirrored against the enemy's, so column 0 targets enemy column
                    // 3, since the two sides face each other.
                    var firstAim = enemyKing.getFirstAim(columnCount - col - 1);
                    for (int row = 0; row < _soliderLineUp.RowCount; row++)
                    {
                        var cur = _sortedSoliders[col][row];
                        if (null != cur)
                        {
                            // Column heads, archers and wizards strike the chosen target directly.
                            if (row == 0 || RoleType.Archer == cur._role_type || RoleType.Wizard == cur._role_type)
                                cur.Attack(firstAim);
                            else
                            {
                                // Other units look back along the column for the nearest unit that
                                // is neither archer nor wizard and follow it; if none exists they
                                // attack the target themselves. Slots before row are filled
                                // because sortSolider packs each column.
                                int frontMelee = row - 1;
                                while (frontMelee >= 0)
                                {
                                    var frontType = _sortedSoliders[col][frontMelee]._role_type;
                                    if (RoleType.Archer != frontType && RoleType.Wizard != frontType)
                                        break;
                                    frontMelee--;
                                }
                                if (frontMelee < 0)
                                {
                                    cur.Attack(firstAim);
                                }
                                else
                                {
                                    cur.FollowAttack(_sortedSoliders[col][frontMelee].transform);
                                }
                            }
                        }
                    }
                }
            }
            /* 
             * 城堡弓箭手移动到驻守位置
             */
            Vector3 pos = new Vector3(garrisonLine, 0f, -7.5f);
            // Castle archers stand at garrisonLine and z -7.5, the middle of the formation band.
            for (int i = 0; i < _soliders[RoleType.Archer_Castle].Count; i++)
            {
                _soliders[RoleType.Archer_Castle][i].MoveTo(pos);
            }
        }
        /// <summary>
        /// 进攻状态: 隔一个攻击对方老家
        /// </summary>
        void statusAttack()
        {
            // 攻击上个列最近的目标..
            for (int col = 0; col < _sortedSoliders.Length; col++)
            {
                // Unlike defense, column col targets the enemy's column col with no mirroring.
                var firstAim = enemyKing.getFirstAim(col);
                for (int row = 0; row < _soliderLineUp.RowCount; row++)
                {
                    var cur = _sortedSoliders[col][row];
                    if (null != cur)
                    {
                        if (row == 0 || RoleType.Archer == cur._role_type || RoleType.Wizard == cur._role_type)
                            cur.Attack(firstAim);
                        else
                        {
                            // 跟踪列中前方第一个非弓箭手、非巫师的单位
                            int frontMelee = row - 1;
                            while (frontMelee >= 0)
                            {
                                var frontType = _sortedSoliders[col][frontMelee]._role_type;
                                if (RoleType.Archer != frontType && RoleType.Wizard != frontType)
                                    break;
                                frontMelee--;
                            }
                            if (frontMelee < 0)
                            {
                                cur.Attack(firstAim);
                            }
                            else
                            {
                                cur.FollowAttack(_sortedSoliders[col][frontMelee].transform);
                            }
                        }
                    }
                }
            }

            // 临时的矿工队列，矿工需要来回，再一段死亡之前会先消除...
            for (int i = 0; i < _soliders[RoleType.Miner].Count; i++)
            {
                // Miners pair up on mines and wrap around: with 5 miners and 2 mines, miners 0 and
                // 1 use mine 0, 2 and 3 use mine 1, and 4 uses mine 0.
                _soliders[RoleType.Miner][i].Attack(goldMines[(i >> 1) % goldMines.Length].transform);
            }

            Vector3 pos = new Vector3(garrisonLine, 0f, -7.5f);
            for (int i = 0; i < _soliders[RoleType.Archer_Castle].Count; i++)
            {
                _soliders[RoleType.Archer_Castle][i].MoveTo(pos);
            }
        }
        /// <summary>
        /// 驻守状态, 全体出击
        /// </summary>
        void statusGarrison()
        {
            // Every unit except castle archers is laid out in rows of four behind garrisonLine,
            // one unit apart in x.
            int direct = isLeft ? 1 : -1;
            float interval = _rect.zLen / (columnCount - 1);
            int index = 0;
            Vector3 pos;
            foreach (var type in _soliders.Keys)
            {
                if (type == RoleType.Archer_Castle)
                    continue;
                foreach (var role in _soliders[type])
                {
                    pos.y = 0f;
                    // Example: index 5 is row 1 and column 1, so x = garrisonLine - direct and z =
                    // -11 + 7/3.
                    pos.x = garrisonLine - (index / columnCount) * 1f * direct;
                    pos.z = _rect.z + (index % columnCount) * interval;
                    role.MoveTo(pos);
                    index++;
                }
            }

            #region 攻击英雄线以内的雕像...
            Transform enemyTrans = enemyKing.getFirstAI();
            float guard = isLeft ? -32f : 32f;
            // guard is -32 on the left and 32 on the right; for the left side this fires while the
            // enemy front's x is between -67 and 3.
            if (System.Math.Abs(enemyTrans.position.x - guard) < 35)
            {
                // 每个方向尽量都要保持有单位，除非距离实在处理不到
                int castleArcherCount = (SoliderCount + 3 - 1) / 3;
                // One castle archer per three counted units, rounded up, kept between 1 and
                // _IntervalGold (10). Example: SoliderCount 11 gives 4.
                if (castleArcherCount <= 0)
                    castleArcherCount = 1;
                if (castleArcherCount > _IntervalGold)
                    castleArcherCount = _IntervalGold;

                var castleArchers = _soliders[RoleType.Archer_Castle];
                // Archers are spawned or destroyed from the end of the list until the count
                // matches.
                int diff = castleArcherCount - castleArchers.Count;
                if (diff > 0)
                {
                    for (; diff > 0; diff--)
                        addSoliderToKing(RoleType.Archer_Castle, false);
                }
                else
                {
                    for (; diff < 0; diff++)
                    {
                        var last = castleArchers[castleArchers.Count - 1];
                        castleArchers.RemoveAt(castleArchers.Count - 1);
                        GameObject.Destroy(last.gameObject);
                    }
                }
                foreach (var role in castleArchers)
                {
                    // Archers beyond |x| 32 first walk to ±31.5, keeping z; those inside that line
                    // attack the enemy front.
                    if (System.Math.Abs(role.transform.position.x) > 32f)
                    {
                        role.MoveTo(new Vector3(isLeft ? -31.5f : 31.5f, 0f, role.transform.position.z));
                    }
                    else
                    {
                        role.Attack(enemyTrans);
                    }
                }
            }
            #endregion
        }


        void Update()
        {
            // While paused no timer advances, so nothing accrues during a pause.
            if (_isPause)
                return;
            _elapseGold += Time.deltaTime;
            _elapseUpdate += Time.deltaTime;
            _elapseSort += Time.deltaTime;
            _elapseDebuff += Time.deltaTime;

            if (_elapseGold >= _IntervalGold)
            {
                _elapseGold = 0;
                Vector3 pos = this.transform.position;
                pos.y = 2;
                // Income is GoldRate for each of the 10 seconds, paid at the statue position
                // raised to y 2.
                this.addGold(GoldRate * _IntervalGold, pos);
                _ui.updateGold();
            }


            // The state routine runs on a half-second tick, not every frame.
            if (_elapseUpdate > _IntervalUpdate)
            {
                _elapseUpdate = 0f;
                switch (_currInstruction)
                {
                    case Instruction.Attack:
                        statusAttack();
                        break;
                    case Instruction.Defense:
                        statusDefense();
                        break;
                    case Instruction.Garrison:
                        statusGarrison();
                        break;
                    default:
                        break;
                }
            }

            if (_elapseDebuff > _IntervalDebuff)
            {
                // Runs before the reset so the DoT update sees the full elapsed time, just over 1
                // second.
                update_dot_buff();
                _elapseDebuff = 0f;
            }
            // Subclass work runs every unpaused frame, after the timed steps.
            KingUpdate();
        }

        protected abstract void KingUpdate();

        /// <summary>
        /// Active damage-over-time debuffs, added by beAttack.
        /// </summary>
        private List<Debuff> _debuff_list = null;

        public void update_dot_buff()
        {
            if (this._debuff_list.Count <= 0)
                return;

            // Walks backwards so RemoveAt does not skip the next entry. Each debuff deals its harm
            // once per tick, however long the tick was, and is removed after the tick that brings
            // rest_time to zero or below.
            for (int i = _debuff_list.Count - 1; i >= 0; i--)
            {
                this._debuff_list[i].rest_time -= this._elapseDebuff;
                this.CurrHP -= this._debuff_list[i].harm;
                if (this._debuff_list[i].rest_time <= 0)
                {
                    this._debuff_list.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Damage first, then the crack effect; Dot debuffs are stored for later ticks while
        /// AdditionalHarm deals its harm at once.
        /// </summary>
        public void beAttack(float damage, List<Debuff> debuffs, List<Vector3> center = null, float radius = 0)
        {
            CurrHP -= damage;
            // The crack particle is created on the first hit at 3 units above the statue and
            // replayed on later hits only when it has stopped.
            if (null == _instanceBroken)
            {
                _instanceBroken = GameObject.Instantiate(prefabBroken, this.transform).GetComponent<ParticleSystem>();
                _instanceBroken.transform.localPosition = new Vector3(0f, 3f, 0f);
            }
            if (!_instanceBroken.isPlaying)
            {
                _instanceBroken.Play();
            }

            if (debuffs != null && debuffs.Count > 0)
            {
                for (var i = 0; i < debuffs.Count; ++i)
                {
                    switch (debuffs[i].debuffType)
                    {
                        case DebuffType.Dot:
                            this._debuff_list.Add(debuffs[i]);
                            break;
                        case DebuffType.AdditionalHarm:
                            CurrHP -= debuffs[i].harm;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the health bar 5 units above the statue and turns it toward a fixed world point,
        /// so both statues' bars face the same direction.
        /// </summary>
        public void initBloodStrip()
        {
            GameObject bloodStrip = GameObject.Instantiate(prefabBloodStrip, this.transform);
            bloodStrip.transform.localPosition = new Vector3(0f, 5f, 0f);
            this.blood_strip = bloodStrip.GetComponent<BloodStrip>();
            this.blood_strip.transform.LookAt(new Vector3(0f, -200f, 1000f));
        }

        /// <summary>
        /// Returns null with an error log for roles that have no training entry.
        /// </summary>
        public train_info getTrainInfo(RoleType type)
        {
            if (!_train_info.ContainsKey(type))
            {
                Debug.LogErrorFormat("Can't train role{0}", (byte)type);
                return null;
            }
            return _train_info[type];
        }

        /// <summary>
        /// Undoes addSoliderToKing's registration: the miner list, the line-up with a forced
        /// resort, then the role list entry with the same SerializationId.
        /// </summary>
        public void soliderDied(IRole role)
        {
            RoleType type = role._role_type;
            // A wizard son's death makes every wizard rebuild its son list.
            if (type == RoleType.Wizard_son)
            {
                foreach (RoleWizard curRole in _soliders[RoleType.Wizard])
                {
                    curRole.update_son_list();
                }
            }
            if (type == RoleType.Miner)
            {
                _sortedMiner.Remove(role);
            }
            _soliderLineUp.removeSolider(role);
            sortSolider(true);
            for (int i = 0; i < _soliders[type].Count; i++)
            {
                if (role.SerializationId == _soliders[type][i].SerializationId)
                {
                    _soliders[type].RemoveAt(i);
                    break;
                }
            }
            // Wizard son deaths do not refresh the soldier UI.
            if (type != RoleType.Wizard_son)
            {
                _ui.updateSolider();
            }
        }

        /// <summary>
        /// Applies an item: buffs go to units alive at that moment, Castle refills HP, and the
        /// warrior, archer and giant items spawn units at skill level 3.
        /// </summary>
        internal void useProp(PropType type)
        {
            switch (type)
            {
                case PropType.Miner:
                    {
                        // Every miner present at that moment gets its own buff, which each
                        // counts down alone. Later spawns do not receive it.
                        foreach (IRole role in this._soliders[RoleType.Miner])
                        {
                            role.addBuff(BuffFactory.buildBuff(BuffType.AttackRate, 1f, BuffFactory.DefaultTime));
                        }
                    }
                    break;
                case PropType.Swrod:
                    {
                        foreach (IRole role in this._soliders[RoleType.Swordsman])
                        {
                            role.addBuff(BuffFactory.buildBuff(BuffType.AttackRate, 1f, BuffFactory.DefaultTime));
                        }
                    }
                    break;
                case PropType.Arrow:
                    // The arrow rain runs as a coroutine across many frames.
                    this.StartCoroutine(shotArrow());
                    break;
                case PropType.WarriorAnger:
                    {
                        foreach (IRole role in this._soliders[RoleType.Warrior])
                        {
                            role.addBuff(BuffFactory.buildBuff(BuffType.Damage, 1f, BuffFactory.DefaultTime));
                        }
                    }
                    break;
                case PropType.Castle:
                    CurrHP = TotalHP;
                    break;
                case PropType.WarriorStrong:
                    addSoliderToKing(RoleType.Warrior, true);
                    break;
                case PropType.WarriorArcher:

                    for (int i = 0; i < 4; ++i)
                        addSoliderToKing(RoleType.Warrior, true);
                    for (int i = 0; i < 4; ++i)
                        addSoliderToKing(RoleType.Archer, true);
                    break;
                case PropType.Giant:
                    for (int i = 0; i < 3; ++i)
                        addSoliderToKing(RoleType.Giant, true);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Fires 5 volleys of 40 arrows, one arrow per frame, with 1.5 seconds between volleys.
        /// Each arrow uses this side's weapon layer, speed 25 and damage 80.
        /// </summary>
        IEnumerator shotArrow()
        {
            int turn_count = 5;
            int arrowLayer = LayerMask.NameToLayer(isLeft ? "MineWeapon" : "EnemyWeapon");
            while (turn_count > 0)
            {
                for (int count = 0; count < 40; ++count)
                {
                    GameObject go = GameObject.Instantiate(this.prefabArrow, this.transform.parent);
                    go.layer = arrowLayer;
                    WeaponArrow arrow = go.GetComponent<WeaponArrow>();

                    arrow.flySpeed = 25;
                    arrow.damage = 80;
                    // Next(10) gives 0 to 9, so each arrow flies at a z from -10 to -1, starting
                    // at x -35.
                    float posZ = _random.Next(10) + -10;
                    arrow.transform.position = new Vector3(-35, 0.1f, posZ);
                    // Target x is from -23 to 22 on the arrow's own z, so each arrow flies
                    // straight along x.
                    arrow.aimPos = new Vector3(_random.Next(46) + -23, 0, posZ);
                    arrow.Active = true;
                    yield return null;
                }
                turn_count--;
                yield return new WaitForSeconds(1.5f);
            }
            yield return null;
        }
        /// <summary>
        /// Destroys every pooled gold effect before the component goes away.
        /// </summary>
        void OnDestroy()
        {
            while (!_goldEffects.empty())
            {
                GameObject.Destroy(_goldEffects.front().gameObject);
                _goldEffects.dequeue();
            }
        }
    }
}
