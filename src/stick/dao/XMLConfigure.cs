/*
 * Loads level and prop definitions from the XML file in the persistent data folder into two
 * dictionaries. This happens once, when getInstance first builds the single instance. Each level
 * element supplies scalar attributes, a jagged array with one role list per stage, and a
 * reinforcement role list, all built by readRoles. After construction the two lookups only read
 * the dictionaries, logging and returning null for a missing key. A missing file, or a numeric
 * attribute that is missing or not a number, makes the constructor throw out of getInstance.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace stick.dao
{
    /// <summary>
    /// Levels and props from game_level_configure.xml in the persistent data folder, where
    /// LoadingUI copies it. The file is read once, by the first getInstance.
    /// </summary>
    public class XMLConfigure
    {
        private static XMLConfigure _instance;

        private Dictionary<int, LevelConfigure> _levels;
        private Dictionary<PropType, PropItem> _props;

        private XMLConfigure()
        {
            _levels = new Dictionary<int, LevelConfigure>();
            _props = new Dictionary<PropType, PropItem>();

            XmlDocument doc = new XmlDocument();
            doc.Load(Application.persistentDataPath + "/game_level_configure.xml");

            // 关卡
            foreach (XmlElement node in doc.SelectNodes("/configure/levels/level"))
            {
                LevelConfigure level = new LevelConfigure();
                level.levelId = int.Parse(node.GetAttribute("id"));
                level.mapType = int.Parse(node.GetAttribute("mapType"));
                level.statueType = int.Parse(node.GetAttribute("statueType"));
                level.reward = int.Parse(node.GetAttribute("reward"));
                level.name = node.GetAttribute("name");
                level.desc = node.GetAttribute("desc");
                level.cond = node.GetAttribute("cond");
                level.str_succ = node.GetAttribute("str_succ");
                level.str_fail = node.GetAttribute("str_fail");

                XmlNodeList stages = node.SelectNodes("stage");
                // One role list per stage element, in document order: two stage elements holding
                // three roles and one role give stageInfo[0].Length 3 and stageInfo[1].Length 1.
                level.stageInfo = new StageItem[stages.Count][];
                for (int i = 0; i < stages.Count; i++)
                {
                    level.stageInfo[i] = readRoles(stages[i]);
                }
                // A level without reinforcement gets an empty one.
                XmlNode reinforcement = node.SelectSingleNode("reinforcement");
                level.reinforcement = null == reinforcement ? new StageItem[0] : readRoles(reinforcement);
                // Add throws on a repeated id, and that exception leaves the constructor, so the
                // whole load fails rather than keeping either level.
                _levels.Add(level.levelId, level);
            }

            // 道具
            foreach (XmlElement node in doc.SelectNodes("/configure/props/prop"))
            {
                PropItem item = new PropItem();
                // The cast accepts any integer, even one that no PropType member names; such a
                // prop is still stored and is found by that same cast value.
                item.type = (PropType)int.Parse(node.GetAttribute("type"));
                item.price = int.Parse(node.GetAttribute("price"));
                item.name = node.GetAttribute("name");
                item.desc = node.GetAttribute("desc");
                // As with levels, a second prop of the same type throws here and aborts the load.
                _props.Add(item.type, item);
            }
        }

        // 单例
        public static XMLConfigure getInstance()
        {
            // If the first build throws, _instance stays null, so the next call reads the file
            // again from the start.
            if (_instance == null)
            {
                _instance = new XMLConfigure();
            }
            return _instance;
        }

        public LevelConfigure getLevelConfigureById(int id)
        {
            // An unknown id is logged and returns null.
            if (!_levels.ContainsKey(id))
            {
                Debug.LogErrorFormat("XMLConfigure: unknow level id {0}", id);
                return null;
            }
            return _levels[id];
        }

        public PropItem getPropByType(PropType type)
        {
            if (!_props.ContainsKey(type))
            {
                Debug.LogErrorFormat("XMLConfigure: unknow prop type {0}", (int)type);
                return null;
            }
            return _props[type];
        }

        /// <summary>
        /// Serves both stage and reinforcement elements: only their role children are read, so an
        /// element with none gives an empty array, the same as a missing reinforcement.
        /// </summary>
        private StageItem[] readRoles(XmlNode node)
        {
            XmlNodeList roles = node.SelectNodes("role");
            StageItem[] items = new StageItem[roles.Count];
            for (int i = 0; i < roles.Count; i++)
            {
                XmlElement role = (XmlElement)roles[i];
                items[i] = new StageItem();
                // byte.Parse throws on a value outside 0 to 255 before the enum cast is reached.
                items[i].type = (RoleType)byte.Parse(role.GetAttribute("type"));
                items[i].count = int.Parse(role.GetAttribute("count"));
            }
            return items;
        }
    }
}
