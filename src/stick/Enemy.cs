/*
 * Declares the command states a unit can be given, and a struct giving a troop queue's range along
 * z.
 */
using UnityEngine;
using stick.utils;
using stick.dao;

namespace stick
{
    public enum Instruction
    {
        Garrison,

        Defense, Attack,

        Pause,
    }

    /// <summary>
    /// 兵队列的纵向范围
    /// </summary>
    public struct QueueZRect
    {
        public float z;
        public float zLen;
    }
}
