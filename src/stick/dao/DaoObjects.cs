/*
 * Holds the plain data records for shop props, saved global currency, sound resource paths, level
 * setup, progress, upgrades, training and role stats. It also defines Buff and Debuff, which
 * compare by ID so they can be found in collections. Server fills most of these records from
 * database rows.
 */
using UnityEngine;

namespace stick.dao
{
    public class PropItem
    {
        public PropType type;
        public int price;
        public string name;
        public string desc;
    }

    public class global_data
    {
        public int diamond;
        /// <summary>
        /// Sized by PropType.Count, one slot per prop type, and indexed by casting PropType to int.
        /// </summary>
        public int[] propCount = new int[(int)PropType.Count];
        
        public global_data()
        {
            for (int i = 0; i < propCount.Length; i++)
            {
                propCount[i] = 0;
            }
        }
    }

    public class EffectType
    {
        public const string EnterGame = "musics/effect_enter_game";
        public const string BtnClick = "musics/effect_btn_click";
        public const string MapClick = "musics/effect_map_click";
        public const string StatueBroken = "musics/effect_";
        public const string GiantFoot = "musics/effect_giant_walk";
        public const string GiantAttack = "musics/effect_giant_attack";
        public const string GiantDie = "musics/effect_giant_die";
        public const string MinerAttack = "musics/effect_miner_attack";
        public const string WarriorBlock = "musics/effect_warrior_block";
        public const string WarriorAttack = "musics/effect_warrior_attack";
        public const string SwordAttack = "musics/effect_sword_attack";
        public const string CommonBeAttack = "musics/effect_common_beAttack";
        public const string CommonDie = "musics/effect_common_die";
        public const string CommonAddGold = "musics/effect_miner_put";
        public const string ResultSuccess = "musics/effect_result_success";
        public const string ResultFailed = "musics/effect_result_failed";
    }

    public class StageItem
    {
        public RoleType type;
        public int count;
    }

    public class LevelConfigure
    {
        public int levelId;
        public int mapType;
        public int statueType;
        public int reward;
        public string name;
        public string desc;
        public string cond;
        public string str_succ;
        public string str_fail;

        /// <summary>
        /// A jagged array, so each row can list a different number of StageItem entries.
        /// </summary>
        public StageItem[][] stageInfo;
        public StageItem[] reinforcement;   // 援军  
    }

    /// <summary>
    /// Field order follows the game_progress table columns that Server reads; isUnlimited comes
    /// from the is_unlimited column.
    /// </summary>
    public class game_progress
    {
        public int id;
        public int difficult;
        public int time;
        public int upgradePoint;
        public int currLevel;
        public int isUnlimited;
        public int zombies;
    }

    /// <summary>
    /// One row per progress and upgrade pair, holding that upgrade's level within the progress.
    /// </summary>
    public class relation_progress_upgrade
    {
        public int upgrade_id;
        public int upgrade_level; 
    }

    public class train_info
    {
        public int role_type;
        public float time;
        public int price;
    }

    public class upgrade_info
    {
        public int id;
        /// <summary>
        /// Server casts this to RoleType to group upgrades by role.
        /// </summary>
        public int role_type;
        public float hp;
        public float damage;
        public float block;
        public float rate;
        public float speed;
        public int limit;
        public float bagCapacity;
        public string desc;
        public string name;
    }

    public class RoleBaseInfo
    {
        public int hp;
        public int damage;
        public float rate;
        public float speed;
        public int armor;
        public int block;
        public int attackRange;
        public int chaseRange;
        public int arriveRange;
        public int sonLimit;
        public int bagCapacity;
        public string role_desc;
        /// <summary>
        /// Server fills this with the IDs of the upgrade_info rows for the same role, in query
        /// order.
        /// </summary>
        public int[] skills_id;
    }
    public class Debuff
    {
        public int serial_number;
        public int buff_id;
        public DebuffType debuffType;
        public DamageType damageType;
        public float total_time;
        public float rest_time;
        public float speed;
        public float harm;
        public override bool Equals(object obj)
        {
            Debuff p = obj as Debuff;

            // Two debuffs are equal only when both serial_number and buff_id match, so the same
            // debuff kind with different serial numbers stays distinct.
            return p != null && serial_number == p.serial_number && buff_id == p.buff_id;
        }
        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal debuffs hash equally.
            var hashCode = -1587641793;
            hashCode = hashCode * -1521134295 + serial_number.GetHashCode();
            hashCode = hashCode * -1521134295 + buff_id.GetHashCode();
            return hashCode;
        }
    }

    public class Buff
    {
        public int buff_id;
        public float total_time;
        public float rest_time;
        public float damage;
        public float speed;
        public float block;
        public float rate;
        public float lifeSteal;     // Percentage
        public float damageReduction;

        /// <summary>
        /// buff_id is not set here and stays 0 until assigned, so unassigned buffs all compare
        /// equal.
        /// </summary>
        public Buff()
        {
            total_time = 0.0f;
            rest_time = 0.0f;
            damage = 0.0f;
            speed = 0.0f;
            block = 0.0f;
            rate = 0.0f;
            lifeSteal = 0.0f;
            damageReduction = 0.0f;
        }
        public override bool Equals(object obj)
        {
            Buff p = obj as Buff;

            // Equality depends only on buff_id, so buffs with different remaining time but the
            // same ID are equal.
            return p != null && buff_id == p.buff_id;
        }
        public int generateId()
        {
            // Mixes each value field with a multiply-and-add chain that wraps on overflow in the
            // default unchecked context; rest_time and buff_id are left out, so the ID stays the
            // same as the buff counts down.
            int id = 776698635;
            id = id * -1521134295 + total_time.GetHashCode();
            id = id * -1521134295 + damage.GetHashCode();
            id = id * -1521134295 + speed.GetHashCode();
            id = id * -1521134295 + block.GetHashCode();
            id = id * -1521134295 + rate.GetHashCode();
            id = id * -1521134295 + lifeSteal.GetHashCode();
            id = id * -1521134295 + damageReduction.GetHashCode();
            return id;
        }
        public override int GetHashCode()
        {
            // Uses only buff_id, matching Equals.
            var hashCode = 601105712;
            hashCode = hashCode * -1521134295 + buff_id.GetHashCode();
            return hashCode;
        }
    }
}
