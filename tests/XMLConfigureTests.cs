/*
 * Loads each of the six levels through the ids Server gives for indexes 0 to 5 and checks that
 * each has its texts, a positive reward, at least two stages whose item types lie in 0 to 5, and
 * reinforcements. It also checks that an unknown id gives null and that each prop type has its
 * entry.
 */
using Xunit;

using stick.dao;

namespace stick.tests
{
    /// <summary>XMLConfigure against the shipped level file.</summary>
    public class XMLConfigureTests
    {
        [Fact]
        public void EveryLevelOfTheDatabaseHasItsStagesAndEveryPropItsPrice()
        {
            Fresh.Data();
            XMLConfigure xml = XMLConfigure.getInstance();
            for (int index = 0; index < 6; index++)
            {
                LevelConfigure level = xml.getLevelConfigureById(Server.getInstance().getLevelId(index));
                Assert.False(string.IsNullOrEmpty(level.name));
                Assert.False(string.IsNullOrEmpty(level.str_succ));
                Assert.False(string.IsNullOrEmpty(level.str_fail));
                Assert.True(level.reward > 0);
                Assert.True(level.stageInfo.Length >= 2);
                foreach (StageItem[] stage in level.stageInfo)
                {
                    foreach (StageItem item in stage)
                        Assert.InRange((int)item.type, 0, 5);
                }
                Assert.NotNull(level.reinforcement);
            }
            // 99 is not a level id, so the lookup returns null instead of throwing.
            Assert.Null(xml.getLevelConfigureById(99));
            // PropType.Count bounds the loop, so every prop type below it needs an entry with a
            // positive price and a name.
            for (int type = 0; type < (int)PropType.Count; type++)
            {
                PropItem prop = xml.getPropByType((PropType)type);
                Assert.Equal((PropType)type, prop.type);
                Assert.True(prop.price > 0);
                Assert.False(string.IsNullOrEmpty(prop.name));
            }
        }
    }
}
