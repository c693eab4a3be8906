/*
 * Numbers prop kinds 0 to 7; Count, 8, equals how many precede it.
 */
using UnityEngine;

namespace stick.dao
{
    public enum PropType
    {
        Miner = 0,
        Swrod = 1,
        Arrow = 2,
        WarriorAnger = 3,
        Castle = 4,
        WarriorStrong = 5,
        WarriorArcher = 6,
        Giant = 7,
        Count = 8
    }
}
