/*
 * Provides a singleton layer over SQLOperator. The constructor loads progress, upgrade, role and
 * global tables into in-memory caches, and later reads come from those caches or from fresh
 * queries. Writes update the database first and change the cache only when rows were affected. A
 * list of money observers has deferred add and remove, applied inside distrubute. destoryInstance
 * closes the database, and the next getInstance reloads everything.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Data;

namespace stick.dao
{
    public class Server
    {
        /// <summary>
        /// Returned by getLevelId when no level row matches.
        /// </summary>
        const int baseLevelId = 1000000;

        static Server _instance;

        SQLOperator _db;
        global_data _globalData;
        /// <summary>
        /// Used only by addGameProgress to pick progress IDs.
        /// </summary>
        System.Random _random;

        List<game_progress> _game_progresses;
        List<upgrade_info> _skill_info;
        /// <summary>
        /// Filled in the constructor with an empty list for each role below RoleType.None, so
        /// lookups for those roles always find a list.
        /// </summary>
        Dictionary<RoleType, List<upgrade_info>> _skill_info_dic;
        Dictionary<RoleType, RoleBaseInfo> _role_info_dic;
        List<IUpdateMoney> observers = new List<IUpdateMoney>();
        /// <summary>
        /// Pending removals and additions, held until the next distrubute call.
        /// </summary>
        List<IUpdateMoney> observersRemove = new List<IUpdateMoney>();
        List<IUpdateMoney> observersAdd = new List<IUpdateMoney>();

        private Server()
        {
            _db = new SQLOperator();
            // UtcNow.Millisecond is 0–999, so the generator has at most 1000 starting seeds.
            _random = new System.Random(System.DateTime.UtcNow.Millisecond);

            _game_progresses = new List<game_progress>();
            _skill_info = new List<upgrade_info>();
            _skill_info_dic = new Dictionary<RoleType, List<upgrade_info>>();

            // 初始化数据结构
            for (int i = 0; i < (int)RoleType.None; i++)
            {
                // Goes through byte because RoleType values are created from byte casts here and
                // in initData.
                RoleType type = (RoleType)(byte)i;
                _skill_info_dic.Add(type, new List<upgrade_info>());
            }

            _role_info_dic = new Dictionary<RoleType, RoleBaseInfo>();

            // Must run after the dictionaries above exist, because initData writes into them.
            initData();
        }

        // 单例
        public static Server getInstance()
        {
            if (_instance == null)
            {
                _instance = new Server();
            }

            return _instance;
        }

        public static void destoryInstance()
        {
            if (_instance != null)
            {
                // Closes the connection before dropping the instance; the next getInstance builds
                // a new Server and reads every table again.
                _instance._db.closeDB();
                _instance = null;
            }
        }
        ~Server()
        {
            // The finalizer only drops the reference; the database is closed in destoryInstance.
            _db = null;
        }

        public void distrubute(string uuid = "")
        {
            // Removals are applied before additions, so an item both removed and added since the
            // last call ends up registered. Because changes wait until here, calling addObserver
            // or removeObserver from inside updateMoney does not alter the list while it is being
            // enumerated.
            foreach (IUpdateMoney element in observersRemove)
            {
                observers.Remove(element);
            }
            // AddRange does not check for duplicates, so an observer added twice is notified
            // twice.
            observers.AddRange(observersAdd);
            observersRemove.Clear();
            observersAdd.Clear();

            foreach (IUpdateMoney observer in observers)
            {
                // && binds tighter than ||, so an empty uuid notifies everyone and a non-empty
                // uuid notifies only observers whose uuid matches.
                if (uuid.Length > 0 && uuid == observer.uuid || uuid.Length == 0)
                {
                    observer.updateMoney(null, null);
                }
            }
        }

        public void addObserver(IUpdateMoney item)
        {
            observersAdd.Add(item);
        }

        public void removeObserver(IUpdateMoney item)
        {
            observersRemove.Add(item);
        }

        #region 初始化数据
        /// <summary>
        /// Loads four tables in order. upgrade_info has to come before role_info, because each
        /// role's skills_id is built from _skill_info_dic.
        /// </summary>
        private void initData()
        {
            // 关卡进度表
            string query_sql = "select id, difficult, time, upgradePoint, currLevel, is_unlimited, zombies from game_progress;";
            IDataReader query_result = _db.executeQuerySQL(query_sql);
            while (query_result.Read())
            {
                // A wrong column count is only logged, and reading continues.
                if (query_result.FieldCount != 7)
                {
                    Debug.LogError("getAllgame_progress error");
                }
                game_progress pro = new game_progress();
                pro.id = query_result.GetInt32(0);
                pro.difficult = query_result.GetInt32(1);
                pro.time = query_result.GetInt32(2);
                pro.upgradePoint = query_result.GetInt32(3);
                pro.currLevel = query_result.GetInt32(4);
                pro.isUnlimited = query_result.GetInt32(5);
                pro.zombies = query_result.GetInt32(6);
                _game_progresses.Add(pro);
            }
            query_result.Dispose();
            query_result = null;

            // 技能表
            query_sql = "select id,role_type,hp,damage,block,rate,speed,`limit`,bagCapacity,desc,name from upgrade_info;";
            query_result = _db.executeQuerySQL(query_sql);
            while (query_result.Read())
            {
                upgrade_info info = new upgrade_info();
                info.id = query_result.GetInt32(0);
                info.role_type = query_result.GetInt32(1);
                info.hp = query_result.GetFloat(2);
                info.damage = query_result.GetFloat(3);
                info.block = query_result.GetFloat(4);
                info.rate = query_result.GetFloat(5);
                info.speed = query_result.GetFloat(6);
                info.limit = query_result.GetInt32(7);
                info.bagCapacity = query_result.GetFloat(8);
                info.desc = query_result.GetString(9);
                info.name = query_result.GetString(10);
                _skill_info.Add(info);
                // A role_type outside the pre-filled range throws KeyNotFoundException.
                _skill_info_dic[(RoleType)(byte)info.role_type].Add(info);
            }
            query_result.Dispose();
            query_result = null;

            // 角色表
            query_sql = "select id,hp,damage,rate,speed,armor,block,attackRange,chaseRange,arriveRange,sonLimit,bagCapacity,role_desc from role_info;";
            query_result = _db.executeQuerySQL(query_sql);
            while (query_result.Read())
            {
                RoleBaseInfo info = new RoleBaseInfo();
                // Column 0 of role_info is the role's ID and becomes the dictionary key.
                RoleType type = (RoleType)(byte)query_result.GetInt32(0);
                info.hp = query_result.GetInt32(1);
                info.damage = query_result.GetInt32(2);
                info.rate = query_result.GetFloat(3);
                info.speed = query_result.GetFloat(4);
                info.armor = query_result.GetInt32(5);
                info.block = query_result.GetInt32(6);
                info.attackRange = query_result.GetInt32(7);
                info.chaseRange = query_result.GetInt32(8);
                info.arriveRange = query_result.GetInt32(9);
                info.sonLimit = query_result.GetInt32(10);
                info.bagCapacity = query_result.GetInt32(11);
                info.role_desc = query_result.GetString(12);

                info.skills_id = new int[_skill_info_dic[type].Count];
                for (int i = 0; i < info.skills_id.Length; i++)
                {
                    info.skills_id[i] = _skill_info_dic[type][i].id;
                }

                // Add throws if two role_info rows share an ID.
                _role_info_dic.Add(type, info);
            }
            query_result.Dispose();
            query_result = null;

            // 全局数据
            query_sql = "select diamond";
            // For example, with PropType.Count of 3 the query is "select diamond,prop0,prop1,prop2
            // from global_data;".
            for (int i = 0; i < (int)PropType.Count; i++)
            {
                query_sql += ",prop" + i;
            }
            query_sql += " from global_data;";
            query_result = _db.executeQuerySQL(query_sql);
            _globalData = new global_data();
            // Reads every row, so the last row's values win; with no row, diamond and all counts
            // stay 0.
            while (query_result.Read())
            {
                _globalData.diamond = query_result.GetInt32(0);
                for (int i = 0; i < (int)PropType.Count; i++)
                {
                    _globalData.propCount[i] = query_result.GetInt32(1 + i);
                }
            }

            query_result.Dispose();
            query_result = null;
        }
        #endregion

        /// <summary>
        /// Linear search of the cache that returns the first match, or null.
        /// </summary>
        public upgrade_info getSkillById(int id)
        {
            upgrade_info info = null;
            foreach (var skill in _skill_info)
            {
                if (skill.id == id)
                {
                    info = skill;
                    break;
                }
            }
            return info;
        }

        public List<upgrade_info> getSkillsByType(RoleType type)
        {
            // Returns the live cached list; a type with no pre-filled entry, such as
            // RoleType.None, throws.
            return _skill_info_dic[type];
        }

        /// <summary>
        /// Queries the database on every call, because upgrade levels are not cached; a repeated
        /// upgrade_id would make Add throw.
        /// </summary>
        public Dictionary<int, int> getSkillLevelByPid(int progress_id)
        {
            Dictionary<int, int> skill_level = new Dictionary<int, int>();
            string query_sql = string.Format("select upgrade_id, upgrade_level from relation_progress_upgrade where progress_id=={0};", progress_id);
            IDataReader query_result = _db.executeQuerySQL(query_sql);
            while (query_result.Read())
            {
                int skill_id = query_result.GetInt32(0);
                int skill_level_value = query_result.GetInt32(1);
                skill_level.Add(skill_id, skill_level_value);
            }
            query_result.Dispose();
            query_result = null;

            return skill_level;
        }

        /// <summary>
        /// 升级某关卡下某技能
        /// </summary>
        /// <param name="progress_id"></param>
        /// <param name="skill_id"></param>
        /// <returns></returns>
        public int upgradeSkill(int progress_id, int skill_id)
        {
            // Changes only the database, since levels are not cached here.
            string sql = string.Format("update relation_progress_upgrade set upgrade_level=upgrade_level+1 where progress_id=={0} and upgrade_id=={1};", progress_id, skill_id);
            return _db.executeUpdateSQL(sql);    // 影响行数返回
        }

        /// <summary>
        /// 更新某游戏进度的升级积分
        /// </summary>
        /// <param name="progress_id"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public int updateUpgradePoint(int progress_id, int value)
        {
            // For example, with upgradePoint 5 and value 3, both the database and the cache become
            // 8 and the method returns 3. It returns 0 when no row changed, so a value of 0 looks
            // the same as a failure.
            string sql = string.Format("update game_progress set upgradePoint=upgradePoint+{0} where id={1};", value, progress_id);
            int iRet = _db.executeUpdateSQL(sql);
            if (iRet > 0)
            {
                // 更新数据缓存
                foreach (var item in _game_progresses)
                {
                    if (item.id == progress_id)
                    {
                        item.upgradePoint += value;
                    }
                }
                return value;
            }
            return 0;
        }

        public RoleBaseInfo getRoleBaseInfo(RoleType type)
        {
            // Logs and returns null for a missing type; otherwise returns the shared cached
            // object.
            if (!_role_info_dic.ContainsKey(type))
            {
                Debug.LogErrorFormat("Unknow role type: {0}", (int)type);
                return null;
            }
            return _role_info_dic[type];
        }

        /// <summary>
        /// Queries the database on every call; a repeated role_type makes Add throw.
        /// </summary>
        public Dictionary<RoleType, train_info> getTrainInfo()
        {
            Dictionary<RoleType, train_info> infos = new Dictionary<RoleType, train_info>();

            string query_str = "select role_type,time,price from train_info;";
            IDataReader query_ret = _db.executeQuerySQL(query_str);
            while (query_ret.Read())
            {
                train_info info = new train_info();
                info.role_type = query_ret.GetInt32(0);
                info.time = query_ret.GetFloat(1);
                info.price = query_ret.GetInt32(2);

                infos.Add((RoleType)(byte)info.role_type, info);
            }
            query_ret.Dispose();
            query_ret = null;
            return infos;
        }

        /// <summary>
        /// 加入新的进度条
        /// </summary>
        /// <param name="type"></param>
        /// <param name="difficult"></param>
        /// <returns></returns>
        public int addGameProgress(int type, int difficult)
        {
            /** 生成进度条id。
             * 先查询当前已有的进度条，通过随机生成[0-9999]的id，确保不会重复。
             */
            HashSet<int> currentProgress = new HashSet<int>();
            // Uniqueness is checked against the cache only, which the constructor filled from the
            // same table.
            foreach (var p in _game_progresses)
                currentProgress.Add(p.id);

            int id = 0;
            while (true)
            {
                // Draws from 0–9999 until it finds an unused ID.
                id = _random.Next(10000);
                if (!currentProgress.Contains(id))
                    break;
            }

            // 插入进度条表
            string sql = string.Format("insert into game_progress(id,difficult,is_unlimited) values({0},{1},{2});", id, difficult, type);
            _db.executeUpdateSQL(sql);

            // 更新缓存
            sql = string.Format("select id, difficult, time, upgradePoint, currLevel, is_unlimited, zombies from game_progress where id=={0};", id);
            IDataReader query_result = _db.executeQuerySQL(sql);
            while (query_result.Read())
            {
                game_progress pro = new game_progress();
                pro.id = query_result.GetInt32(0);
                pro.difficult = query_result.GetInt32(1);
                pro.time = query_result.GetInt32(2);
                pro.upgradePoint = query_result.GetInt32(3);
                pro.currLevel = query_result.GetInt32(4);
                pro.isUnlimited = query_result.GetInt32(5);
                pro.zombies = query_result.GetInt32(6);
                _game_progresses.Add(pro);
            }
            query_result.Dispose();
            query_result = null;

            // 升级表，共技能数
            sql = "insert into relation_progress_upgrade(progress_id, upgrade_id, upgrade_level) values";
            // Adds one level-0 row per cached skill; for example, progress 42 with skills 1 and 2
            // gives "values(42,1,0),(42,2,0);".
            for (int i = 0; i < _skill_info.Count; i++)
            {
                string new_sql = string.Format("({0},{1},{2})", id, _skill_info[i].id, 0);
                if (i != _skill_info.Count - 1)
                {
                    new_sql += ",";
                }
                sql += new_sql;
            }
            sql += ";";
            _db.executeUpdateSQL(sql);
            return id;
        }

        /// <summary>
        /// 清空关卡进度信息
        /// </summary>
        /// <param name="progress_id"></param>
        public void deleteGameProgress(int progress_id)
        {
            // 更新数据库，先删副表，后删主表
            string sql = string.Format("delete from relation_progress_upgrade where progress_id=={0};", progress_id);
            int nRet = _db.executeUpdateSQL(sql);
            Debug.LogFormat("delete relation_progress_upgrade progress_id {0}, result {1}.", progress_id, nRet);

            sql = string.Format("delete from game_progress where id=={0}", progress_id);
            nRet = _db.executeUpdateSQL(sql);
            Debug.LogFormat("delete game_progress progress_id{0}, result{1}", progress_id, nRet);

            // 更新缓存表
            for (int i = 0; i < _game_progresses.Count; i++)
            {
                if (_game_progresses[i].id == progress_id)
                {
                    _game_progresses.RemoveAt(i);
                    break;
                }
            }
        }

        public game_progress getGameProgress(int id)
        {
            game_progress pg = null;
            foreach (var item in _game_progresses)
            {
                if (item.id == id)
                {
                    pg = item;
                    break;
                }
            }
            return pg;
        }

        public List<game_progress> getAllGameProgress()
        {
            // Returns the live cache, so changes a caller makes to the list change the server's
            // view.
            return _game_progresses;
        }

        public int getLevelId(int levelIdx, int isEndless = 0)
        {
            string sql = string.Format("select id from conf_game_level where level=={0} and is_endless=={1};", levelIdx, isEndless);
            IDataReader dr = _db.executeQuerySQL(sql);
            int levelBaseId = -1;
            // If several rows match, the last ID read wins.
            while (dr.Read())
            {
                levelBaseId = dr.GetInt32(0);
            }

            // With no match it falls back to baseLevelId and logs the request.
            if (levelBaseId == -1)
            {
                levelBaseId = baseLevelId;
                brarano.Utils.Log(string.Format("Server::getLevelId({0},{1}), Get Level id failed...", levelIdx, isEndless));
            }

            dr.Dispose();
            dr = null;
            return levelBaseId;
        }
        public Dictionary<int, int> getAiSkillLevel(int levelId)
        {
            Dictionary<int, int> skillLevels = new Dictionary<int, int>();
            string sql = string.Format("select skill_id,skill_level from conf_skill_level where level_id=={0};", levelId);
            IDataReader dr = _db.executeQuerySQL(sql);
            while (dr.Read())
            {
                int skillId = dr.GetInt32(0);
                int skillLevel = dr.GetInt32(1);
                skillLevels.Add(skillId, skillLevel);
            }
            dr.Dispose();
            dr = null;
            return skillLevels;
        }

        /// <summary>
        /// Chooses between two columns of the level row; with no row, both stay 0 and 0 is
        /// returned.
        /// </summary>
        public int getInitGold(int levelId, bool isLeft)
        {
            string sql = "select gold_left,gold_right from conf_game_level where id=" + levelId + ";";
            IDataReader dr = _db.executeQuerySQL(sql);
            int gold_left = 0;
            int gold_right = 0;
            while (dr.Read())
            {
                gold_left = dr.GetInt32(0);
                gold_right = dr.GetInt32(1);
            }
            dr.Close();
            dr = null;
            return isLeft ? gold_left : gold_right;
        }

        public int getDiamond() { return _globalData.diamond; }
        /// <summary>
        /// Indexes propCount by the enum's int value, taken straight from the cache.
        /// </summary>
        public int getPropCount(PropType type) { return _globalData.propCount[(int)type]; }

        public int updateProp(PropType type, int add)
        {
            int index = (int)type;
            // Has no WHERE clause, so it changes every global_data row.
            string sql = string.Format("update global_data set prop{0}=prop{0}+{1}", index, add);
            int nRet = _db.executeUpdateSQL(sql);
            if (nRet != 0)
            {
                _globalData.propCount[index] += add;
            }
            else
            {
                Debug.LogError("Server.updateProp(): no data has changed...");
            }
            // Returns the cached count whether or not the update took; for example, a count of 4
            // with add -1 returns 3 on success and 4 when nothing changed.
            return _globalData.propCount[index];
        }

        public int updateDiamond(int addition)
        {
            // 更新数据库
            string sql = string.Format("update global_data set diamond=diamond+{0};", addition);
            int nRet = _db.executeUpdateSQL(sql);
            if (nRet != 0)
            {
                // 更新缓存
                _globalData.diamond += addition;
            }
            else
            {
                Debug.LogError("Server:addDiamond(): no data has changed...");
            }

            return _globalData.diamond;
        }

        // 通关某个关卡。
        public bool completeLevel(int progress_id, int level_id)
        {
            // Level 5 and above return true without touching progress.
            if (level_id >= 5) return true;
            // Progress advances only when the finished level equals currLevel; for example, with
            // currLevel 2, finishing level 2 moves it to 3, and replaying level 1 changes nothing.
            // Both paths return false.
            if (level_id == getGameProgress(progress_id).currLevel)
            {
                // 更新数据库
                string sql = string.Format("update game_progress set currLevel={0} where id=={1};", level_id + 1, progress_id);
                int nRet = _db.executeUpdateSQL(sql);
                if (nRet > 0)
                {
                    // 更新缓存
                    foreach (var item in _game_progresses)
                    {
                        if (item.id == progress_id)
                        {
                            item.currLevel = level_id + 1;
                        }
                    }
                }
                else
                {
                    brarano.Utils.Log("Server.completeLevel(): update currLevel error...");
                }
            }
            return false;
        }

        /// <summary>
        /// 累计游戏时间
        /// </summary>
        /// <param name="progress_id"></param>
        /// <param name="time"></param>
        public void updateProgressTime(int progress_id, int time)
        {
            // time is backquoted so the column name reads as an identifier; a zero row count only
            // logs a warning and leaves the cache unchanged.
            string sql = string.Format("update game_progress set `time`=`time`+{0} where id=={1};", time, progress_id);
            int nRet = _db.executeUpdateSQL(sql);
            if (nRet == 0)
            {
                Debug.LogWarning("Server::updateProgressTime() failed...");
            }
            else
            {
                // 更新缓存
                foreach (var item in _game_progresses)
                {
                    if (item.id == progress_id)
                    {
                        item.time += time;
                    }
                }
            }
        }

        public int compute_role_level(int curr, int amount)
        {
            /** 计算多阵营情况下不同角色的等级
             */

            int nRetLevel = 1;
            // With amount 3, curr is returned as it is, except that 0 becomes 1. With amount 6,
            // 0–2 gives 1, 3–4 gives 2, and anything else gives 3. With any other amount, 0–3
            // gives 1, 4–7 gives 2, and anything else gives 3. For example, curr 5 with amount 6
            // gives 3, and a negative curr falls into the last branch.
            switch (amount)
            {
                case 3:
                    nRetLevel = curr == 0 ? 1 : curr;
                    break;
                case 6:
                    if (0 <= curr && curr <= 2)
                        nRetLevel = 1;
                    else if (3 <= curr && curr <= 4)
                        nRetLevel = 2;
                    else
                        nRetLevel = 3;
                    break;
                default:
                    if (0 <= curr && curr <= 3)
                        nRetLevel = 1;
                    else if (4 <= curr && curr <= 7)
                        nRetLevel = 2;
                    else
                        nRetLevel = 3;
                    break;
            }
            return nRetLevel;
        }

        void initGameLevel() {
        }
    };
}
