/*
 * Plays the level map and the upgrade screen on a save made through the menu, checking level
 * selection and entry, the shop and return buttons, and skill upgrades with their point cost and
 * persistence. NewSave leaves the Player on the map of a new level-one save and returns that
 * save's id, which tests pass to Server to set progress or points directly.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

using stick.dao;

namespace stick.tests
{
    /// <summary>The level map and the upgrade screen, played from the Loading scene on a new save.</summary>
    public class MapTests
    {
        /// <summary>
        /// Holds the level buttons and the selection marker ani_node.
        /// </summary>
        const string Aim = "Canvas/ui_map/layer_aim";
        /// <summary>
        /// The upgrade options are clones of one prefab, so only an index suffix tells them apart.
        /// </summary>
        const string Skills = "Canvas/ui_upgrade/panel_skill/upgrade_option(Clone)";

        static Player NewSave(out int save)
        {
            var p = new Player();
            p.Do("click Canvas/panel_main/btnStart", "click Canvas/panel_progress/panel_create/btn_0");
            save = GameTmpConfigure.getInstance().getSelectedProgress();
            return p;
        }

        [Fact]
        public void OnlyReachedLevelsAreSelectedAndASecondClickEntersTheLevel()
        {
            Player p = NewSave(out int save);
            // Progress and diamonds are changed through Server, so the map is left and reopened
            // from the slot to show them.
            Server.getInstance().completeLevel(save, 0);
            Server.getInstance().updateDiamond(50);
            Assert.Contains("showAdver(7,", p.Do("click Canvas/ui_map/layer_ui/btn_return", "click Canvas/panel_main/btnStart", "click Canvas/panel_progress/panel_items/item_game(Clone)[0]"));
            // A new save shows 300 diamonds, so 350 confirms the 50 added.
            Assert.Equal("350", p.Text("Canvas/ui_map/layer_ui/img_diamond/text"));
            Assert.Equal("3", p.Text("Canvas/ui_map/layer_ui/img_upgrade/text"));
            Transform selected = p.Find(Aim + "/ani_node").transform;
            // With level 0 completed, the marker starts on the next level, button 1.
            Assert.Equal(p.Find(Aim + "/btn_1").transform.position, selected.position);

            p.Do("click " + Aim + "/btn_3");
            // Button 3 lies beyond the reached levels, so the marker stays on button 1.
            Assert.Equal(p.Find(Aim + "/btn_1").transform.position, selected.position);
            p.Do("click " + Aim + "/btn_0");
            Assert.Equal(p.Find(Aim + "/btn_0").transform.position, selected.position);
            // A second click on the level already selected enters it and records its id.
            p.Do("click " + Aim + "/btn_0");
            Assert.Equal(Server.getInstance().getLevelId(0), GameTmpConfigure.getInstance().getCurrentLevelID());
            Assert.Equal(0, GameTmpConfigure.getInstance().getCurrLevelInfo().Value);
        }

        [Fact]
        public void MapReturnsToTheMainMenuAndOpensTheShop()
        {
            Player p = NewSave(out int save);
            Assert.Contains("showAdver(3,", p.Do("click Canvas/ui_map/layer_ui/btn_shop"));
            Assert.Equal("300", p.Text("Canvas/ui_map/ui_shop(Clone)/top/img_diamond/text"));
            p.Do("click Canvas/ui_map/ui_shop(Clone)/top/btn_return", "click Canvas/ui_map/layer_ui/btn_return");
            Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void UpgradingSpendsAPointUpToLevelThreeIsSavedAndDressesThePreview()
        {
            Player p = NewSave(out int save);
            Assert.Contains("showAdver(5,", p.Do("click Canvas/ui_map/layer_ui/btn_upgrade"));
            Assert.Equal(7, p.Find("Canvas/ui_upgrade/panel_btn").transform.childCount);
            // On a new save the second tab button cannot be pressed.
            Assert.False(p.CanPress("Canvas/ui_upgrade/panel_btn/upgrade_btn(Clone)[1]"));

            p.Do("click Canvas/ui_upgrade/panel_btn/upgrade_btn(Clone)[2]");
            // The archer tab lists exactly two options, indices 0 and 1.
            Assert.Null(p.Find(Skills + "[2]"));
            RectTransform bar = p.Find("Canvas/ui_upgrade/panel_btn/upgrade_btn(Clone)[2]/item0").GetComponent<RectTransform>();
            float y = bar.anchoredPosition.y;
            // Three upgrades spend all three starting points: the first skill goes to 2, the
            // second to 1.
            p.Do("click " + Skills + "[0]/btn_upgrade", "click " + Skills + "[0]/btn_upgrade", "click " + Skills + "[1]/btn_upgrade");
            // Upgrading leaves the tab button's bar where it was.
            Assert.Equal(y, bar.anchoredPosition.y);
            Assert.Equal("2/3", p.Text(Skills + "[0]/text_level"));
            Assert.Equal("1/3", p.Text(Skills + "[1]/text_level"));
            Assert.Equal("0", p.Text("Canvas/ui_upgrade/text_point"));
            Transform head = p.Find("terrain_upgrade/archer(Clone)/Bip002/Bip002 Pelvis/Bip002 Spine/Bip002 Spine1/Bip002 Neck/Bip002 Head").transform;
            // The archer preview's head shows the level_2 piece and hides the level_1 piece.
            Assert.True(head.Find("level_2").gameObject.activeSelf);
            Assert.False(head.Find("level_1").gameObject.activeSelf);

            // No points: nothing changes.
            Assert.Contains("upgrade failed", p.Do("click " + Skills + "[1]/btn_upgrade"));
            Assert.Equal("1/3", p.Text(Skills + "[1]/text_level"));

            // Level 3 is the most.
            Server.getInstance().updateUpgradePoint(save, 2);
            // With two points, the first click raises the first skill to 3; the second finds it at
            // the top and spends nothing, leaving one point.
            p.Do("click " + Skills + "[0]/btn_upgrade", "click " + Skills + "[0]/btn_upgrade");
            Assert.Equal("3/3", p.Text(Skills + "[0]/text_level"));
            Assert.Equal("1", p.Text("Canvas/ui_upgrade/text_point"));

            int skill = Server.getInstance().getSkillsByType(RoleType.Archer)[0].id;
            p.Do("click Canvas/ui_upgrade/btn_ok");
            Assert.NotNull(p.Find("Canvas/ui_map"));
            // Restart reads the saved values back from the same data folder.
            p.Restart();
            Assert.Equal(3, Server.getInstance().getSkillLevelByPid(save)[skill]);
            Assert.Equal(1, Server.getInstance().getGameProgress(save).upgradePoint);
        }
    }
}
