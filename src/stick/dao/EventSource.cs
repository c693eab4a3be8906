/*
 * Gives event sources, named after game screens and stages, fixed integer values 0 through 17, so
 * each number stays put even if members are reordered.
 */
using UnityEngine;


namespace stick.dao
{
    public enum EventSource
    {
        ESMainUI = 0,
        ESSignUI = 1,
        ESRewardResult = 2,
        ESShopUI = 3,
        ESHelpUI = 4,
        ESEquipmentUI = 5,
        ESProgressUI = 6,
        ESMapUI = 7,
        ESLevelDesc = 8,
        ESGamePause = 9,
        ESGameResult = 10,
        ESGameExit = 11,
        ESCount = 12,
        ESEncourageA = 13,
        ESEncourageB = 14,
        ESEncourageC = 15,
        ESEncourageD = 16,
        ESAmount = 17
    }
}
