/*
 * Builds Buff and Debuff objects with their timers and an ID derived from their values.
 */
using UnityEngine;

namespace stick.dao
{
    public class BuffFactory
    {
        /// <summary>
        /// Durations are in the same units as the rest_time countdown; MaxTime is 24 * 3600 =
        /// 86400.
        /// </summary>
        public const int DefaultTime = 20;
        public const int MaxTime = 24 * 3600;

        public static Buff buildBuff(BuffType buffType, float value, int time=DefaultTime) 
        {
            Buff buff = new Buff();
            // Every type starts with the caller's time, and LifeSteal and DamageReduction then
            // override it with MaxTime.
            buff.total_time = time;

            switch(buffType)
            {
                case BuffType.SpeedAdd:
                    buff.speed = value;
                    break;
                case BuffType.AttackRate:
                    buff.rate = value;
                    break;
                case BuffType.Damage:
                    buff.damage = value;
                    break;
                case BuffType.LifeSteal:
                    buff.lifeSteal = value;
                    buff.total_time = MaxTime;
                    break;
                case BuffType.DamageReduction:
                    buff.damageReduction = value;
                    buff.total_time = MaxTime;
                    break;
                default:
                    break;
            }
            // Copied after the switch so the countdown starts from the overridden duration.
            buff.rest_time = buff.total_time;
            // The ID is computed from the values just set, so two buffs built with the same type,
            // value and time get equal IDs and compare equal.
            buff.buff_id = buff.generateId();
            return buff;
        }

        public static Debuff buildDebuff(DebuffType debuffType, DamageType damageType, float value, int time=DefaultTime)
        {
            Debuff debuff = new Debuff();
            // For example, with debuffType 2, damageType 1, value 0.5 and time 20, the ID is 200 +
            // 1 + 500 + 200000 = 200701. It is computed before the switch, so AdditionalHarm uses
            // the time passed in.
            debuff.buff_id = (int)debuffType * 100 + (int)damageType + (int)(1000 * value) + time * 10000;
            debuff.debuffType = debuffType;
            debuff.damageType = damageType;
            debuff.total_time = time;
            debuff.rest_time = time;

            switch(debuffType)
            {
                case DebuffType.AdditionalHarm:
                    // AdditionalHarm lasts zero time and only carries its harm value.
                    debuff.total_time = 0;
                    debuff.rest_time = 0;
                    debuff.harm = value;
                    break;
                case DebuffType.Dot:
                    debuff.harm = value;
                    break;
                case DebuffType.Slow:
                    debuff.speed = value;
                    break;
                default:
                    break;
            }
            return debuff;
        }
    }
}
