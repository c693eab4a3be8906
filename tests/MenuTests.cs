/*
 * Plays the main menu from the Loading scene on an empty data folder: panel changes and Escape,
 * creating, continuing and deleting saves, the sound switches, help tabs, daily sign-in, the prize
 * wheel and the shop. Results come from three places: the text each command prints, widgets found
 * by path, and Server, which after Restart shows what was stored. The showAdver and exitGame
 * checks only look for the call text in that output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

using stick.dao;
using stick.utils;

namespace stick.tests
{
    /// <summary>The main menu's jobs, played from the Loading scene.</summary>
    public class MenuTests
    {
        const string Main = "Canvas/panel_main";
        /// <summary>
        /// The save slots; Create holds the difficulty buttons, whose index becomes the new save's
        /// difficult value.
        /// </summary>
        const string Items = "Canvas/panel_progress/panel_items";
        const string Create = "Canvas/panel_progress/panel_create";

        [Fact]
        public void PanelsMoveOnStartReturnAndEscapeAndEscapeOnMainAsksTheAdSideToExit()
        {
            var p = new Player();
            // The main menu's call is printed during the start, so it is found in Opening.
            Assert.Contains("showAdver(0,", p.Opening);
            Assert.Contains("showAdver(6,", p.Do("click " + Main + "/btnStart"));
            Assert.NotNull(p.Find("Canvas/panel_progress"));
            // Start swaps the panels: the progress panel is found and the main panel is gone.
            Assert.Null(p.Find(Main));

            p.Do("key Escape");
            Assert.NotNull(p.Find(Main));
            // Escape on the progress panel goes back; on the main panel it prints exitGame() and
            // the menu stays.
            Assert.Contains("exitGame()", p.Do("key Escape"));
            Assert.NotNull(p.Find(Main));
        }

        [Fact]
        public void NewGameMakesASaveAtLevelOneAndSlotsShowEachSaveAndANewGameWhileFewerThanThree()
        {
            var p = new Player();
            p.Do("click " + Main + "/btnStart");
            // With no saves, Start opens the difficulty buttons directly instead of the slot list.
            Assert.NotNull(p.Find(Create));
            Assert.Null(p.Find(Items));
            // The short wait lets the scene switch to GameMap.
            Assert.Contains("showAdver(7,", p.Do("click " + Create + "/btn_2", "wait 0.1"));
            Assert.Equal("GameMap", SceneManager.GetActiveScene().name);
            game_progress save = Server.getInstance().getAllGameProgress()[0];
            Assert.Equal(2, save.difficult);
            Assert.Equal(0, save.currLevel);

            // Two more saves, with difficulties 0 and 1, fill slots 1 and 2; each empty slot shows
            // the new-game label and opens the difficulty buttons.
            for (int difficulty = 0; difficulty < 2; difficulty++)
            {
                p.Do("click Canvas/ui_map/layer_ui/btn_return", "click " + Main + "/btnStart");
                Assert.Equal("新游戏", p.Text(Items + "/item_game(Clone)[" + (difficulty + 1) + "]/text_content"));
                p.Do("click " + Items + "/item_game(Clone)[" + (difficulty + 1) + "]", "click " + Create + "/btn_" + difficulty, "wait 0.1");
            }
            p.Do("click Canvas/ui_map/layer_ui/btn_return", "click " + Main + "/btnStart");
            Assert.Equal("第1关", p.Text(Items + "/item_game(Clone)[0]/text_status"));
            // Slots keep creation order, so their difficulty labels follow 2, 0, 1.
            Assert.Equal("疯狂(0)", p.Text(Items + "/item_game(Clone)[0]/img_time/text_time"));
            Assert.Equal("简单(0)", p.Text(Items + "/item_game(Clone)[1]/img_time/text_time"));
            Assert.Equal("困难(0)", p.Text(Items + "/item_game(Clone)[2]/img_time/text_time"));
            // Three saves fill every slot, so no fourth slot and no new-game slot remain.
            Assert.Null(p.Find(Items + "/item_game(Clone)[3]"));
            Assert.Equal(512f, p.Find(Items + "/item_game(Clone)[2]").GetComponent<RectTransform>().anchoredPosition.x);
        }

        [Fact]
        public void ASlotContinuesItsSaveAndDeleteAsksThenRemovesIt()
        {
            var p = new Player();
            p.Do("click " + Main + "/btnStart", "click " + Create + "/btn_0", "wait 0.1", "click Canvas/ui_map/layer_ui/btn_return", "click " + Main + "/btnStart");
            int id = Server.getInstance().getAllGameProgress()[0].id;
            string slot = Items + "/item_game(Clone)[0]";

            p.Do("click " + slot + "/panel_delete/btn_delete");
            // Delete first asks with ok and cancel buttons; cancel removes them and keeps the
            // save.
            Assert.NotNull(p.Find(slot + "/panel_delete/btn_ok"));
            p.Do("click " + slot + "/panel_delete/btn_cancel");
            Assert.Null(p.Find(slot + "/panel_delete/btn_ok"));
            Assert.NotNull(Server.getInstance().getGameProgress(id));

            // Clicking a filled slot continues it: the map opens with that save selected.
            p.Do("click " + slot, "wait 0.1");
            Assert.Equal("GameMap", SceneManager.GetActiveScene().name);
            Assert.Equal(id, GameTmpConfigure.getInstance().getSelectedProgress());

            p.Do("click Canvas/ui_map/layer_ui/btn_return", "click " + Main + "/btnStart");
            p.Do("click " + slot + "/panel_delete/btn_delete", "click " + slot + "/panel_delete/btn_ok");
            // After ok, the slot turns back into a new-game slot without a delete panel.
            Assert.Equal("新游戏", p.Text(slot + "/text_content"));
            Assert.Null(p.Find(slot + "/panel_delete"));
            p.Restart();
            // The delete reached storage, since a restart finds no saves.
            Assert.Empty(Server.getInstance().getAllGameProgress());
        }

        [Fact]
        public void SwitchesSetMusicAndEveryEffectSourceAndAreSaved()
        {
            var p = new Player();
            // The wait lets the menu's audio objects start; the effect source begins at 0.8.
            p.Do("wait 1");
            AudioSource effects = GameObject.FindGameObjectWithTag("uiAudio").GetComponent<AudioSource>();
            AudioManager manager = GameObject.FindGameObjectWithTag("AudioManager").GetComponent<AudioManager>();
            Assert.Equal(0.8f, effects.volume);

            p.Do("toggle " + Main + "/toggle_music", "toggle " + Main + "/toggle_effect");
            // The music switch zeroes both the manager's MusicVolume and its own AudioSource; the
            // effect switch zeroes the tagged effect source.
            Assert.Equal(0f, manager.MusicVolume);
            Assert.Equal(0f, manager.GetComponent<AudioSource>().volume);
            Assert.Equal(0f, effects.volume);

            p.Restart();
            // The switch states are read back from saved settings after a restart.
            Assert.True(p.Find(Main + "/toggle_music").GetComponent<Toggle>().isOn);
            Assert.False(p.Find(Main + "/toggle_effect").GetComponent<Toggle>().isOn);
            p.Do("toggle " + Main + "/toggle_effect", "wait 1");
            // The effect source is looked up again because Restart started the program anew;
            // switching effects back on restores 0.8.
            Assert.Equal(0.8f, GameObject.FindGameObjectWithTag("uiAudio").GetComponent<AudioSource>().volume);
        }

        [Fact]
        public void HelpDisablesTheChosenTabMovesTheArrowAndResetsOnClose()
        {
            var p = new Player();
            string bottom = "Canvas/dialog_help/img_bg/panel_bottom";
            Assert.Contains("showAdver(4,", p.Do("click " + Main + "/panel_sub_menu/btn_0"));
            // The opening tab's button is disabled, marking it as chosen.
            Assert.False(p.CanPress(bottom + "/btn_0"));

            p.Do("click " + bottom + "/btn_4");
            Assert.False(p.CanPress(bottom + "/btn_4"));
            Assert.True(p.CanPress(bottom + "/btn_0"));
            // The arrow moves to the chosen tab's x.
            Assert.Equal(p.Find(bottom + "/btn_4").GetComponent<RectTransform>().anchoredPosition.x, p.Find(bottom + "/flag_arrow").GetComponent<RectTransform>().anchoredPosition.x);

            p.Do("click Canvas/dialog_help/img_bg/btn_close", "click " + Main + "/panel_sub_menu/btn_0");
            Assert.False(p.CanPress(bottom + "/btn_0"));
            Assert.True(p.CanPress(bottom + "/btn_4"));
            // Closing and reopening resets the choice and the arrow to the first tab.
            Assert.Equal(p.Find(bottom + "/btn_0").GetComponent<RectTransform>().anchoredPosition.x, p.Find(bottom + "/flag_arrow").GetComponent<RectTransform>().anchoredPosition.x);
        }

        /// <summary>
        /// Writes the sign-in record straight into PlayerPrefs: one date per argument, that many
        /// days before now in UTC, formatted in the current culture and joined by commas.
        /// SignedBefore(2, 1) records the day before yesterday and yesterday.
        /// </summary>
        static void SignedBefore(params int[] daysAgo)
        {
            var dates = new List<string>();
            foreach (int d in daysAgo)
                dates.Add(DateTime.UtcNow.AddDays(-d).ToString(CultureInfo.CurrentCulture));
            PlayerPrefs.SetString("SignInfo", string.Join(",", dates));
        }

        [Fact]
        public void SignInGivesTheStreakDaysDiamondsOnceADayAndAMissedDayRestartsIt()
        {
            var p = new Player();
            string content = "Canvas/panel_sign/img_bg/img_content";
            int diamond = Server.getInstance().getDiamond();
            // The record is written before the sign panel opens, since the panel is where it takes
            // effect.
            SignedBefore(2, 1);
            Assert.Contains("showAdver(1,", p.Do("click " + Main + "/panel_sub_menu/btn_1"));
            p.Do("click " + content + "/btn_sign");
            // Two signed days in a row before today make today's sign-in worth 200 diamonds.
            Assert.Equal(diamond + 200, Server.getInstance().getDiamond());
            Assert.False(p.CanPress(content + "/btn_sign"));
            Assert.Equal("已签到", p.Text(content + "/btn_sign/text"));

            p.Do("click Canvas/panel_sign/img_bg/btn_close", "click " + Main + "/panel_sub_menu/btn_1");
            // Reopening the panel on the same day keeps the button disabled, and a restart adds
            // nothing.
            Assert.False(p.CanPress(content + "/btn_sign"));
            p.Restart();
            Assert.Equal(diamond + 200, Server.getInstance().getDiamond());

            // With yesterday missed, the streak restarts: signing adds only 100, and only the
            // first day's flag shows.
            SignedBefore(3, 2);
            p.Do("click " + Main + "/panel_sub_menu/btn_1", "click " + content + "/btn_sign");
            Assert.Equal(diamond + 300, Server.getInstance().getDiamond());
            Assert.NotNull(p.Find(content + "/item_0/sign_flag"));
            Assert.Null(p.Find(content + "/item_1/sign_flag"));
        }

        [Fact]
        public void TheWheelSpinsOnceADayAndSavesAndAnnouncesItsPrize()
        {
            var p = new Player();
            int diamond = Server.getInstance().getDiamond();
            // The return button is disabled while the wheel spins; ten seconds is enough for a
            // prompt to appear.
            p.Do("click " + Main + "/lotteryBG/button", "click " + Main + "/panel_lottery/btn_lottery");
            Assert.False(p.CanPress(Main + "/panel_lottery/btn_return"));
            p.Do("wait 10");
            string prompt = p.Text(Main + "/panel_lottery/DialogNormal(Clone)/img_bg/text_prompt");
            int props = 0;
            // Sums the held count of every prop type below PropType.Count.
            for (int i = 0; i < (int)PropType.Count; i++)
                props += Server.getInstance().getPropCount((PropType)i);
            // The prize is known only from the prompt: when it holds the first marker text, it
            // must name the diamond gain; otherwise the prop total is 1 if it holds the second
            // marker and 0 if it holds neither.
            if (prompt.Contains("钻石"))
                Assert.Contains((Server.getInstance().getDiamond() - diamond).ToString(), prompt);
            else
                Assert.Equal(prompt.Contains("道具") ? 1 : 0, props);

            p.Do("click " + Main + "/panel_lottery/DialogNormal(Clone)/img_bg/btn_ok", "click " + Main + "/panel_lottery/btn_return");
            p.Restart();
            p.Do("click " + Main + "/lotteryBG/button");
            // After a restart the spin button stays disabled, so the once-a-day state is saved.
            Assert.False(p.CanPress(Main + "/panel_lottery/btn_lottery"));
        }

        [Fact]
        public void TheShopSellsAPropForItsPriceAndTooFewDiamondsBuyNothing()
        {
            var p = new Player();
            string shop = "Canvas/ui_shop";
            Assert.Contains("showAdver(3,", p.Do("click " + Main + "/panel_sub_menu/btn_2"));
            // The shop shows the 300-diamond balance a new data folder starts with.
            Assert.Equal("300", p.Text(shop + "/top/img_diamond/text"));
            PropItem arrow = XMLConfigure.getInstance().getPropByType(PropType.Arrow);
            Assert.Equal(arrow.name, p.Text(shop + "/content/prop_item(Clone)[2]/text_name"));

            // Selecting the third item, the arrow, shows its description; buying it sets its count
            // to 1 and takes its price off the balance.
            p.Do("click " + shop + "/content/prop_item(Clone)[2]", "click " + shop + "/right/btn_buy");
            Assert.Equal(arrow.desc, p.Text(shop + "/right/prop_desc"));
            Assert.Equal("1", p.Text(shop + "/content/prop_item(Clone)[2]/img_number/text"));
            Assert.Equal((300 - arrow.price).ToString(), p.Text(shop + "/top/img_diamond/text"));

            // The balance left is too small for the eighth item, so buying leaves its count at 0.
            p.Do("click " + shop + "/content/prop_item(Clone)[7]", "click " + shop + "/right/btn_buy");
            Assert.Equal("0", p.Text(shop + "/content/prop_item(Clone)[7]/img_number/text"));
            p.Restart();
            // After a restart only the arrow's price is gone and one arrow is held.
            Assert.Equal(300 - arrow.price, Server.getInstance().getDiamond());
            Assert.Equal(1, Server.getInstance().getPropCount(PropType.Arrow));
        }
    }
}
