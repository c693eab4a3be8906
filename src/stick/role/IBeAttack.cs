/*
 * Contract for anything that can take damage. It exposes total and current HP and a blood strip,
 * adds and removes debuffs, takes hits with optional area centres and a radius, and refreshes
 * damage-over-time effects.
 */
using System.Collections.Generic;

using stick.dao;
using UnityEngine;
using stick.utils;

namespace stick.role
{
    public interface IBeAttack
    {
        #region 属性

        // 单例血条
        BloodStrip blood_strip { get; set; }
        float TotalHP { get; set; }
        float CurrHP { get; set; }
        void initBloodStrip();
        #endregion

        #region 外部作用方法
        void addDebuff(Debuff buff);
        void removeDebuff(Debuff dbuff);
        void beAttack(float damage, List<Debuff> debuffs, List<Vector3> center = null,float radius = 0);
        #endregion

        /// <summary>
        /// 目标身上有dot 属性时候，需要每0.5s 刷新一次buff
        /// </summary>
        void update_dot_buff();
    }

}
