/*
 * Exercises Server against its database: creating, reading and deleting a save with its skill
 * rows, upgrading skills and points, completing levels, storing props and diamonds, and the
 * per-level and per-type configuration. Most tests call Server.destoryInstance() and then
 * getInstance() again, so the values checked afterwards are read back from storage rather than
 * from the instance that wrote them. Each test runs Fresh.Data() first.
 */
using System.Collections.Generic;
using Xunit;

using stick.dao;

namespace stick.tests
{
    /// <summary>Server against the shipped database.</summary>
    public class ServerTests
    {
        [Fact]
        public void NewSaveStartsAtLevelZeroWithPointsAndEverySkillAtLevelZero()
        {
            Fresh.Data();
            Server server = Server.getInstance();
            // The second argument becomes the save's difficult value; a new save starts at level 0
            // with a time of 0 and some upgrade points.
            int id = server.addGameProgress(0, 2);

            game_progress save = server.getGameProgress(id);
            Assert.Equal(2, save.difficult);
            Assert.Equal(0, save.currLevel);
            Assert.Equal(0, save.time);
            Assert.True(save.upgradePoint > 0);
            Dictionary<int, int> levels = server.getSkillLevelByPid(id);
            // Giant and Wizard_son are not in this list; every type listed has one to three
            // skills, each with a level of 0 for the new save.
            foreach (RoleType type in new[] { RoleType.Miner, RoleType.Swordsman, RoleType.Archer, RoleType.Warrior, RoleType.Wizard, RoleType.Archer_Castle, RoleType.Castle })
            {
                Assert.InRange(server.getSkillsByType(type).Count, 1, 3);
                foreach (upgrade_info skill in server.getSkillsByType(type))
                    Assert.Equal(0, levels[skill.id]);
            }

            // The save and its rows come back from the file.
            Server.destoryInstance();
            Assert.Equal(2, Server.getInstance().getGameProgress(id).difficult);
            Server.getInstance().deleteGameProgress(id);
            Assert.Null(Server.getInstance().getGameProgress(id));
            // Deleting the save also removes its skill levels, so the lookup gives an empty
            // dictionary rather than failing.
            Assert.Empty(Server.getInstance().getSkillLevelByPid(id));
        }

        [Fact]
        public void UpgradeSkillAndPointsChangeOnlyAnExistingSave()
        {
            Fresh.Data();
            Server server = Server.getInstance();
            int id = server.addGameProgress(0, 0);
            int skill = server.getSkillsByType(RoleType.Archer)[0].id;
            int points = server.getGameProgress(id).upgradePoint;

            // upgradeSkill returns 1 on an existing save and the level goes from 0 to 1; id + 1
            // has no save, so the calls on it return 0.
            Assert.Equal(1, server.upgradeSkill(id, skill));
            Assert.Equal(1, server.getSkillLevelByPid(id)[skill]);
            Assert.Equal(0, server.upgradeSkill(id + 1, skill));
            // On the existing save the point update returns -1 here, and the stored points drop by
            // one.
            Assert.Equal(-1, server.updateUpgradePoint(id, -1));
            Assert.Equal(points - 1, server.getGameProgress(id).upgradePoint);
            Assert.Equal(0, server.updateUpgradePoint(id + 1, 5));

            Server.destoryInstance();
            // The lowered points still read back after the instance is dropped.
            Assert.Equal(points - 1, Server.getInstance().getGameProgress(id).upgradePoint);
        }

        [Fact]
        public void CompleteLevelAdvancesOnlyTheCurrentLevelBelowTheLast()
        {
            Fresh.Data();
            Server server = Server.getInstance();
            int id = server.addGameProgress(0, 0);

            // Clearing the current level returns false and moves currLevel from 0 to 1.
            Assert.False(server.completeLevel(id, 0));
            Assert.Equal(1, server.getGameProgress(id).currLevel);
            // A replay of a cleared level changes nothing.
            Assert.False(server.completeLevel(id, 0));
            Assert.Equal(1, server.getGameProgress(id).currLevel);
            // The last level reports the end and leaves the save as it is.
            Assert.True(server.completeLevel(id, 5));
            Assert.Equal(1, server.getGameProgress(id).currLevel);

            // updateProgressTime stores the value given, 42, as the save's time.
            server.updateProgressTime(id, 42);
            Assert.Equal(42, server.getGameProgress(id).time);
            Server.destoryInstance();
            Assert.Equal(1, Server.getInstance().getGameProgress(id).currLevel);
            Assert.Equal(42, Server.getInstance().getGameProgress(id).time);
        }

        [Fact]
        public void PropsAndDiamondsAreSaved()
        {
            Fresh.Data();
            Server server = Server.getInstance();
            int diamond = server.getDiamond();

            // updateProp adds the change and returns the new count, 0 + 2 = 2 and then 2 - 1 = 1;
            // updateDiamond returns the new total in the same way.
            Assert.Equal(2, server.updateProp(PropType.Giant, 2));
            Assert.Equal(1, server.updateProp(PropType.Giant, -1));
            Assert.Equal(diamond - 100, server.updateDiamond(-100));

            Server.destoryInstance();
            Assert.Equal(1, Server.getInstance().getPropCount(PropType.Giant));
            // A prop that was never updated reads back as 0.
            Assert.Equal(0, Server.getInstance().getPropCount(PropType.Miner));
            Assert.Equal(diamond - 100, Server.getInstance().getDiamond());
        }

        [Fact]
        public void LevelsTrainingAndRolesAreConfiguredForEveryType()
        {
            Fresh.Data();
            Server server = Server.getInstance();
            for (int level = 0; level < 6; level++)
            {
                // Indexes 0 to 5 map to real level ids, and index 6, past the last, gives 1000000,
                // which none of the six ids equal.
                int id = server.getLevelId(level);
                Assert.NotEqual(1000000, id);
                Assert.True(server.getInitGold(id, true) > 0);
                // Every castle skill has the enemy's level, as KingRight reads them without a check.
                Dictionary<int, int> ai = server.getAiSkillLevel(id);
                foreach (int skill in server.getRoleBaseInfo(RoleType.Castle).skills_id)
                    Assert.True(ai.ContainsKey(skill));
            }
            Assert.Equal(1000000, server.getLevelId(6));
            // getTrainInfo has six entries, and each of the nine RoleType values 0 to 8 has base
            // info.
            Assert.Equal(6, server.getTrainInfo().Count);
            for (int type = 0; type < 9; type++)
                Assert.NotNull(server.getRoleBaseInfo((RoleType)type));
        }

        [Theory]
        [InlineData(0, 3, 1)]
        [InlineData(2, 3, 2)]
        [InlineData(2, 6, 1)]
        [InlineData(3, 6, 2)]
        [InlineData(5, 6, 3)]
        [InlineData(3, 9, 1)]
        [InlineData(4, 9, 2)]
        [InlineData(8, 9, 3)]
        public void RoleLevelFollowsTheSummedSkillLevels(int sum, int max, int level)
        {
            // compute_role_level maps the summed skill levels against max to a level of 1 to 3;
            // with max 6, sums of 2, 3 and 5 give 1, 2 and 3.
            Fresh.Data();
            Assert.Equal(level, Server.getInstance().compute_role_level(sum, max));
        }
    }
}
