/*
 * Byte-backed, serializable unit kinds numbered from 0. None is last, and SoliderQueue counts
 * every kind below it.
 */
using System;

namespace stick.dao
{
    [Serializable]
    public enum RoleType : byte
    {
        Miner = 0,
        Swordsman,
        Archer,
        Warrior,
        Wizard,
        Giant,
        Wizard_son,
        Archer_Castle,
        Castle,
        None
    }
}
