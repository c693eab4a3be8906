/*
 * Drives a SoliderQueue from a debug panel. A dropdown picks the role type, insert builds a
 * placeholder role with a fresh serial number and queues it, remove deletes whatever sits at the
 * typed row and column, and display logs the grid row by row.
 */
using System.Collections.Generic;
using stick.utils;
using stick.dao;
using stick.ui;
using stick.role;
using UnityEngine.UI;
using UnityEngine;

namespace stick.test
{
    /// <summary>
    /// Holds only a role type and a serial id. Inside this namespace it hides stick.role.IRole, so
    /// the panel writes that name out in full.
    /// </summary>
    public class IRole
    {
        public RoleType _role_type;
        public int SerializationId;
    }

    public class test : MonoBehaviour
    {
        // input
        public InputField input_row;
        public InputField input_col;
        public Dropdown dropdown_type;

        // wait to insert or remove type
        RoleType curr_type;
        /// <summary>
        /// Indexed by the integer value of RoleType, so the order must match the enum, from miner
        /// up to castle.
        /// </summary>
        readonly string[] role_names = {
        "miner", "swordsman", "archer", "warrior", "wizard", "giant", "wizard_son", "archer_castle", "castle"
    };

        //queue
        SoliderQueue queue = new SoliderQueue();
        /// <summary>
        /// Incremented before use, so the first inserted role gets id 1. The queue finds roles to
        /// remove by this id.
        /// </summary>
        int serial_number = 0;

        // Use this for initialization
        void Start()
        {
            transform.Find("btn_insert").GetComponent<Button>().onClick.AddListener(() => { onBtnClick("insert"); });
            transform.Find("btn_remove").GetComponent<Button>().onClick.AddListener(() => { onBtnClick("remove"); });
            transform.Find("btn_display").GetComponent<Button>().onClick.AddListener(() => { onBtnClick("display"); });

            dropdown_type.onValueChanged.AddListener(onDropdownChange);

            List<string> opts = new List<string>();
            // Only the first seven names, miner through wizard_son, are offered, so casting a
            // dropdown index to RoleType lands on the matching value. Until the dropdown changes,
            // curr_type stays Miner, which the queue ignores.
            for (int i = 0; i < 7; ++i)
                opts.Add(role_names[i]);

            dropdown_type.AddOptions(opts);

        }

        void onBtnClick(string type)
        {
            if (type == "insert")
            {
                // The queue reads only the type and the serial number. The object stays inactive,
                // so the role gets no Awake and needs no game data.
                GameObject go = new GameObject(role_names[(int)curr_type]);
                go.SetActive(false);
                go.transform.SetParent(transform);
                stick.role.IRole role = go.AddComponent<RoleSwordsman>();
                role._role_type = curr_type;
                role.SerializationId = ++serial_number;
                queue.addSolider(role);
            }
            else if (type == "remove")
            {
                // int.Parse throws FormatException on empty or non-numeric text. at() indexes the
                // grid directly, so a row outside 0 to 24 or a column outside 0 to 3 throws.
                int row = int.Parse(input_row.text);
                int col = int.Parse(input_col.text);
                stick.role.IRole role = queue.at(row, col);
                if (null != role)
                {
                    queue.removeSoliderByPos(row, col);
                    Destroy(role.gameObject);
                }
            }
            else if (type == "display")
            {
                // One line a row, front row first; "-" is an empty cell.
                for (int row = 0; row < queue.RowCount; ++row)
                {
                    string line = "row " + row + ":";
                    for (int col = 0; col < SoliderQueue.columnCount; ++col)
                    {
                        stick.role.IRole role = queue.at(row, col);
                        line += " " + (null == role ? "-" : role_names[(int)role._role_type]);
                    }
                    Debug.Log(line);
                }
            }
        }

        public void onDropdownChange(int idx)
        {
            curr_type = (RoleType)idx;
        }

    }

}
