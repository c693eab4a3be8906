/*
 * Checks battle rules on bare components and shared instances, with no scene loaded: the soldier
 * formation grid, the SkillManager training queue, BuffFactory buffs and debuffs, and how a role's
 * stats combine base info, skill levels and buffs. The formation tests build units with Unit,
 * which sets only a type and an id. The stat tests use LiveUnit, which also loads base info and
 * skill levels from Server and gives the role a BloodStrip. Tests that read data call Fresh.Data()
 * first, and the training test resets SkillManager before use.
 */
using System;
using UnityEngine;
using Xunit;

using stick.dao;
using stick.role;
using stick.utils;

namespace stick.tests
{
    /// <summary>The rules under the battle that need no scene: formation, training queue, buffs, unit stats.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Every unit is a RoleSwordsman component whatever its type; only _role_type and
        /// SerializationId are set, so these units differ in nothing else.
        /// </summary>
        static IRole Unit(RoleType type, int id)
        {
            IRole role = Engine.Prefab("unit").AddComponent<RoleSwordsman>();
            role._role_type = type;
            role.SerializationId = id;
            return role;
        }

        [Fact]
        public void FormationPutsGiantsFirstThenMeleeThenWizardsThenArchersAndLeavesMinersOut()
        {
            Fresh.Data();
            var queue = new SoliderQueue();
            // Units are added out of order and mixed with a miner and a castle archer, so the row
            // order checked below comes from the type and not from the order of adding.
            IRole archer = Unit(RoleType.Archer, 1), sword = Unit(RoleType.Swordsman, 2), giant = Unit(RoleType.Giant, 3), wizard = Unit(RoleType.Wizard, 4);
            foreach (IRole r in new[] { archer, sword, Unit(RoleType.Miner, 5), giant, wizard, Unit(RoleType.Archer_Castle, 6) })
                queue.addSolider(r);

            Assert.Equal(4, queue.RowCount);
            Assert.Same(giant, queue.at(0, 0));
            Assert.Same(sword, queue.at(1, 0));
            Assert.Same(wizard, queue.at(2, 0));
            Assert.Same(archer, queue.at(3, 0));

            // Without the giant its row goes and the others move up.
            queue.removeSolider(giant);
            Assert.Equal(3, queue.RowCount);
            Assert.Same(sword, queue.at(0, 0));
            // The archer row falls from 3 to 2, one step for the dropped giant row.
            Assert.Same(archer, queue.at(2, 0));
        }

        [Fact]
        public void FormationFillsRowsOfFourPutsSummonsFirstAndClosesGaps()
        {
            Fresh.Data();
            var queue = new SoliderQueue();
            var swords = new IRole[5];
            for (int i = 0; i < swords.Length; i++)
                queue.addSolider(swords[i] = Unit(RoleType.Swordsman, 10 + i));
            // Five swordsmen fill rows of four: row 0 holds four and row 1 holds the fifth.
            Assert.Equal(2, queue.RowCount);
            Assert.Equal(4, queue.columnSize(0));
            Assert.Equal(1, queue.columnSize(1));

            // The last soldier fills the gap and the emptied row is dropped.
            queue.removeSolider(swords[1]);
            Assert.Equal(1, queue.RowCount);
            // Removing column 1 of row 0 pulls swords[4] from row 1 into that cell, which leaves
            // row 1 empty.
            Assert.Same(swords[4], queue.at(0, 1));

            IRole son = Unit(RoleType.Wizard_son, 20);
            queue.addSolider(son);
            // The summon takes the front cell and the soldier there moves down its column.
            Assert.Same(son, queue.at(0, 0));
            Assert.Same(swords[4], queue.at(0, 1));
            Assert.Same(swords[0], queue.at(1, 0));
            Assert.Equal(2, queue.RowCount);

            // A giant opens the grid's 25th and last row in front.
            for (int i = 0; i < 91; i++)
                queue.addSolider(Unit(RoleType.Swordsman, 30 + i));
            IRole giant = Unit(RoleType.Giant, 200);
            queue.addSolider(giant);
            Assert.Equal(25, queue.RowCount);
            Assert.Same(giant, queue.at(0, 0));
        }

        [Fact]
        public void TrainingQueueCancelsTheLastOfATypeAndCountsSpaces()
        {
            SkillManager manager = SkillManager.getInstance();
            manager.reset();
            // The test expects type 3 to start with 4, entry 3 of this array, and getTrainTime(6)
            // to throw because the array has six entries.
            manager.setTrainTime(new float[] { 1, 2, 3, 4, 5, 6 });
            manager.startTrainSolider(1, 1);
            manager.startTrainSolider(3, 2);
            manager.startTrainSolider(1, 1);
            // getTrainCount sums the second argument of startTrainSolider, 1 + 2 + 1 = 4, while
            // getSameTypeCount counts entries, two of type 1.
            Assert.Equal(4, manager.getTrainCount());
            Assert.Equal(2, manager.getSameTypeCount(1));

            manager.getHead().restTime = 0.5f;
            // Cancelling type 1 takes the later of its two entries, not the head, so the head
            // keeps the restTime of 0.5 set above.
            manager.cancelTrainSolider(1);
            Assert.Equal(1, manager.getSameTypeCount(1));
            Assert.Equal(0.5f, manager.getHead().restTime);
            manager.removeHead(1);
            Assert.Equal(3, manager.getHead().type);
            // The new head starts with type 3's full time, 4, from the array given to
            // setTrainTime.
            Assert.Equal(4f, manager.getHead().restTime);
            // Index 6 is past the six entries, and Assert.Throws needs exactly a plain Exception
            // here.
            Assert.Throws<Exception>(() => manager.getTrainTime(6));
        }

        [Fact]
        public void BuffsAndDebuffsTakeTheirTimesAndIds()
        {
            Buff steal = BuffFactory.buildBuff(BuffType.LifeSteal, 0.1f, 5);
            // LifeSteal ignores the time of 5 passed in and gets BuffFactory.MaxTime, while
            // AttackRate below keeps its 20.
            Assert.Equal(BuffFactory.MaxTime, steal.rest_time);
            Buff rate = BuffFactory.buildBuff(BuffType.AttackRate, 1f, 20);
            Assert.Equal(1f, rate.rate);
            Assert.Equal(20f, rate.rest_time);
            // Buffs built with the same type, rate and time compare equal; in the NotEqual case
            // only the type differs.
            Assert.Equal(rate, BuffFactory.buildBuff(BuffType.AttackRate, 1f, 20));
            Assert.NotEqual(rate, BuffFactory.buildBuff(BuffType.Damage, 1f, 20));

            Debuff dot = BuffFactory.buildDebuff(DebuffType.Dot, DamageType.Physical, 0.5f, 20);
            Assert.Equal(200701, dot.buff_id);
            Assert.Equal(0.5f, dot.harm);
            Debuff harm = BuffFactory.buildDebuff(DebuffType.AdditionalHarm, DamageType.Magic, 30, 20);
            // AdditionalHarm gets a rest_time of 0 even though 20 is passed, and its 30 goes to
            // harm.
            Assert.Equal(0f, harm.rest_time);
            Assert.Equal(30f, harm.harm);
            // Slow is built without a time argument, and its rate lands in speed.
            Assert.Equal(-0.4f, BuffFactory.buildDebuff(DebuffType.Slow, DamageType.Node, -0.4f).speed);
        }

        static IRole LiveUnit(RoleType type, params int[] levels)
        {
            IRole role = new GameObject("unit").AddComponent<RoleSwordsman>();
            role._role_type = type;
            // Unlike Unit, the role takes its base info from Server, so callers run Fresh.Data()
            // first.
            role._role_baseinfo = Server.getInstance().getRoleBaseInfo(type);
            for (int i = 0; i < levels.Length; i++)
                role.addSkillLevel(role._role_baseinfo.skills_id[i], levels[i]);
            role.blood_strip = new GameObject("strip").AddComponent<BloodStrip>();
            return role;
        }

        [Fact]
        public void StatsAddSkillLevelsAndBuffsToTheBase()
        {
            Fresh.Data();
            IRole role = LiveUnit(RoleType.Swordsman, 3, 0, 0);
            RoleBaseInfo info = role._role_baseinfo;
            upgrade_info blade = Server.getInstance().getSkillById(info.skills_id[0]);
            role.updateRoleInfo();
            // Level 3 of the first skill scales damage: with a blade.damage of 0.1 the expected
            // value is base × 1.3, and hp, armor and rate stay at their base values.
            Assert.Equal(info.damage * (1 + blade.damage * 3), role.Damage, 3);
            Assert.Equal(info.hp, role.TotalHP, 3);
            Assert.Equal(info.armor, role.Armor);
            Assert.Equal(info.rate, role.AttackRate, 3);

            role.addBuff(BuffFactory.buildBuff(BuffType.AttackRate, 1f, 20));
            role.addBuff(BuffFactory.buildBuff(BuffType.Damage, 1f, 20));
            // An AttackRate buff of rate 1 halves AttackRate, and a Damage buff of rate 1 adds one
            // more base to the damage factor, giving 1 + 1 + 3 × blade.damage.
            Assert.Equal(info.rate / 2, role.AttackRate, 3);
            Assert.Equal(info.damage * (2 + blade.damage * 3), role.Damage, 3);
            // MoveSpeedSlow is expected at 60 percent of MoveSpeed.
            Assert.Equal(role.MoveSpeed * 0.6f, role.MoveSpeedSlow, 3);
        }

        [Fact]
        public void DamageLosesArmorThenReductionAndNeitherHitNorHealPassesTheLimits()
        {
            Fresh.Data();
            IRole role = LiveUnit(RoleType.Warrior, 0, 0, 0);
            role.updateRoleInfo();
            role.CurrHP = role.TotalHP;
            int armor = role.Armor;
            Assert.True(armor > 0);

            // Armor comes off each hit first: a hit of 20 + armor costs 20, and a hit equal to
            // armor costs nothing.
            Assert.Equal(20, role.subHP(20 + armor));
            Assert.Equal(0, role.subHP(armor));
            role.addBuff(BuffFactory.buildBuff(BuffType.DamageReduction, 0.5f));
            // With a DamageReduction of 0.5, the 20 left after armor is halved to 10, so the role
            // is now 30 below TotalHP.
            Assert.Equal(10, role.subHP(20 + armor));
            // addHP returns only what it restored, 30 of the 1000, and stops at TotalHP; a hit far
            // above the remaining HP returns the full TotalHP and leaves CurrHP at 0.
            Assert.Equal(30, role.addHP(1000));
            Assert.Equal(role.TotalHP, role.CurrHP);
            Assert.Equal((int)role.TotalHP, role.subHP(100000));
            Assert.Equal(0f, role.CurrHP);
        }
    }
}
