/*
 * Left-side king: Initialize finds the sibling statue_right as its enemy, loads skill levels for
 * the selected progress, builds its info and starts at full HP; KingUpdate does nothing.
 */
using stick.dao;
using UnityEngine;

namespace stick
{
   public class KingLeft : IKing
    {
        protected override void Initialize()
        {
            enemyKing = transform.parent.Find("statue_right").GetComponent<IKing>();
            baseSerialNumber = 1024;
            int pid = GameTmpConfigure.getInstance().getSelectedProgress();
            _skillLevels = Server.getInstance().getSkillLevelByPid(pid);
            initKingInfo();

            CurrHP = TotalHP;
        }

        protected override void KingUpdate()
        {

        }
    }
}
