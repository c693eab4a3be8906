/*
 * Xunit tests that play a level through a Player, issuing click, toggle and wait commands by
 * hierarchy path and then checking the kings, the live units, UI texts and what the Server has
 * saved. Most tests start from Player.InBattle, whose out value is the save slot later read back
 * with getGameProgress. One test reaches the battle by clicking through the menus itself. Units
 * reads the live roles of one side and type from the terrain object's children. Some checks
 * inspect the text Do returns, looking for refusal messages or for the word Exception.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

using stick.dao;
using stick.example;
using stick.role;
using stick.weapon;

namespace stick.tests
{
    /// <summary>A level played from the map: the battle, props, pause and the result.</summary>
    public class BattleTests
    {
        /// <summary>
        /// Path prefix of a training button: a digit gives the button for that unit slot, whose
        /// children include text_count and btn_cancel. Slot 0 is charged the miner's price and slot
        /// 1 the swordsman's.
        /// </summary>
        const string Train = "Canvas/panel_train/btn_";
        /// <summary>
        /// Path prefix inside the result dialog, under which the prompt, diamond, time and button
        /// children are read.
        /// </summary>
        const string Result = "Canvas/dialog_result/image_bg/";

        /// <summary>
        /// Iterating a Transform visits only its direct children, so units nested deeper are not
        /// counted; children with no IRole, of the other side or type, or with HP at or below zero
        /// are skipped.
        /// </summary>
        static List<IRole> Units(bool left, RoleType type)
        {
            var list = new List<IRole>();
            foreach (Transform t in Commands.Find("terrain").transform)
            {
                IRole role = t.GetComponent<IRole>();
                if (role != null && role._king.isLeft == left && role._role_type == type && role.CurrHP > 0)
                    list.Add(role);
            }
            return list;
        }

        [Fact]
        public void GoldComesEveryTenSecondsTrainingCostsGoldAndTheEnemyOpensWithItsFirstStage()
        {
            Player p = Player.InBattle(out int save);
            Assert.Equal("GameScene_0", SceneManager.GetActiveScene().name);
            IKing left = p.King(true);
            LevelConfigure level = XMLConfigure.getInstance().getLevelConfigureById(GameTmpConfigure.getInstance().getCurrentLevelID());
            // The enemy must already hold the first stage of the level when the battle starts:
            // each stage item's count is matched against that type's live enemy units.
            foreach (StageItem item in level.stageInfo[0])
                Assert.Equal(item.count, Units(false, item.type).Count);

            int gold = left.Gold;
            p.Do("wait 10");
            // Ten seconds must add exactly GoldRate per second; for example a rate of 5 turns 100
            // gold into 150, and the status text must show the same number.
            Assert.Equal(gold + left.GoldRate * 10, left.Gold);
            Assert.Equal(left.Gold.ToString(), p.Text("Canvas/panel_status/text_gold"));

            gold = left.Gold;
            // Queues from slots 1 and 2, then cancels the slot 2 unit, so the net cost is one
            // swordsman and only slot 1 keeps a count.
            p.Do("click " + Train + "1", "click " + Train + "2", "click " + Train + "2/btn_cancel");
            Assert.Equal(gold - left.getTrainInfo(RoleType.Swordsman).price, left.Gold);
            Assert.Equal("1", p.Text(Train + "1/text_count"));
            Assert.Equal("0", p.Text(Train + "2/text_count"));
            // Waiting the swordsman's training time plus a tenth of a second lets it finish; the
            // soldier count then reads 1 and the queue count is back to 0.
            p.Do("wait " + (left.getTrainInfo(RoleType.Swordsman).time + 0.1f));
            Assert.Single(Units(true, RoleType.Swordsman));
            Assert.Equal("1", p.Text("Canvas/panel_status/text_solider"));
            Assert.Equal("0", p.Text(Train + "1/text_count"));
            // Its only column is the last one a query from the next column reaches.
            Assert.Same(Units(true, RoleType.Swordsman)[0].transform, left.getFirstAim(1));

            // With only 10 gold, slot 5 must be refused with the message in Do's output, and
            // neither gold nor the queue may change.
            left.Gold = 10;
            Assert.Contains("Gold is not enough", p.Do("click " + Train + "5"));
            Assert.Equal(10, left.Gold);
            Assert.Equal("0", p.Text(Train + "5/text_count"));
        }

        [Fact]
        public void InstructionsMoveTheTroopsAndTheyFightTheirWayToTheEnemyStatue()
        {
            Player p = Player.InBattle(out int save);
            IKing left = p.King(true), right = p.King(false);
            left.Gold = 5000;
            // Ample gold queues four units from slot 1 and two from slot 2; after 22 seconds the
            // swordsmen must stand between x -20 and -12 and the archers behind x -16.
            foreach (int type in new[] { 1, 1, 1, 1, 2, 2 })
                p.Do("click " + Train + type);
            p.Do("wait 22");
            foreach (IRole r in Units(true, RoleType.Swordsman))
                Assert.InRange(r.transform.position.x, -20f, -12f);
            foreach (IRole r in Units(true, RoleType.Archer))
                Assert.True(r.transform.position.x < -16f);

            // After the garrison order and ten seconds the swordsmen must be behind x -35, further
            // left than before.
            p.Do("click Canvas/panel_instruction/btn_garrison", "wait 10");
            Assert.Equal(Instruction.Garrison, left._currInstruction);
            foreach (IRole r in Units(true, RoleType.Swordsman))
                Assert.True(r.transform.position.x < -35f);

            foreach (int type in new[] { 3, 1, 1, 4, 5 })
                p.Do("click " + Train + type);
            // More units join before the attack order; after sixty seconds the enemy statue must
            // have lost some HP, and the defense button must switch the instruction to Defense.
            p.Do("click Canvas/panel_instruction/btn_attack", "wait 60");
            Assert.True(right.CurrHP < right.TotalHP);
            p.Do("click Canvas/panel_instruction/btn_defense");
            Assert.Equal(Instruction.Defense, left._currInstruction);
        }

        [Fact]
        public void EachPropIsSpentFromTheSavedCountAndDoesItsEffect()
        {
            // Gives one of every prop type below PropType.Count, then clicks through the main,
            // progress and map panels to start a battle instead of using InBattle.
            var p = new Player();
            for (int i = 0; i < (int)PropType.Count; i++)
                Server.getInstance().updateProp((PropType)i, 1);
            p.Do("click Canvas/panel_main/btnStart", "click Canvas/panel_progress/panel_create/btn_0", "click Canvas/ui_map/layer_ui/btn_start", "wait 0.1");
            IKing left = p.King(true);
            left.Gold = 1000;
            // Three units from slot 0 and one from slot 1; the 13-second wait lets training end so
            // a miner and a swordsman can be read.
            p.Do("click " + Train + "0", "click " + Train + "0", "click " + Train + "0", "click " + Train + "1", "wait 13");
            IRole miner = Units(true, RoleType.Miner)[0], sword = Units(true, RoleType.Swordsman)[0];
            float minerRate = miner.AttackRate, swordRate = sword.AttackRate;

            // Each of the three miners counts its own 20 s.
            p.Do("click Canvas/panel_prop/btn_0", "click Canvas/panel_prop/btn_1", "wait 10");
            // Props 0 and 1 must each leave AttackRate at half the recorded value, compared to
            // three decimals.
            Assert.Equal(minerRate / 2, miner.AttackRate, 3);
            Assert.Equal(swordRate / 2, sword.AttackRate, 3);
            // Prop 5 must bring a warrior within a tenth of a second, and prop 3 must then raise
            // its Damage.
            p.Do("click Canvas/panel_prop/btn_5", "wait 0.1");
            IRole warrior = Units(true, RoleType.Warrior)[0];
            float damage = warrior.Damage;
            p.Do("click Canvas/panel_prop/btn_3");
            Assert.True(warrior.Damage > damage);
            p.Do("click Canvas/panel_prop/btn_6", "click Canvas/panel_prop/btn_7", "wait 0.1");
            // The counts cover every live unit of the type on the left side, so the warrior from
            // prop 5 is among the five.
            Assert.Equal(5, Units(true, RoleType.Warrior).Count);
            Assert.Equal(4, Units(true, RoleType.Archer).Count);
            Assert.Equal(3, Units(true, RoleType.Giant).Count);

            // 500 damage to the king, then prop 4 must bring it back to full HP.
            left.beAttack(500, null);
            p.Do("click Canvas/panel_prop/btn_4");
            Assert.Equal(left.TotalHP, left.CurrHP);
            // Prop 2 must leave between 1 and 40 active WeaponArrow objects among all live objects
            // after half a second.
            p.Do("click Canvas/panel_prop/btn_2", "wait 0.5");
            int arrows = 0;
            foreach (GameObject go in Engine.AllLiveObjects())
                arrows += go.GetComponent<WeaponArrow>() != null && go.activeSelf ? 1 : 0;
            Assert.InRange(arrows, 1, 40);

            // Each prop was set to one, so a second use of prop 2 is refused; afterwards every
            // prop button and the server must show zero of each type.
            Assert.Contains("Prop is not enough", p.Do("click Canvas/panel_prop/btn_2"));
            for (int i = 0; i < (int)PropType.Count; i++)
            {
                Assert.Equal("0", p.Text("Canvas/panel_prop/btn_" + i + "/text_count"));
                Assert.Equal(0, Server.getInstance().getPropCount((PropType)i));
            }
        }
    
        [Fact]
        public void PauseStopsBothSidesAndResumesRetriesOrReturnsToTheMapAfterAConfirm()
        {
            Player p = Player.InBattle(out int save);
            IKing left = p.King(true);
            // While paused, fifteen seconds of waiting must not change the gold.
            p.Do("click Canvas/btn_pause");
            int gold = left.Gold;
            p.Do("wait 15");
            Assert.Equal(gold, left.Gold);
            p.Do("toggle Canvas/dialog_pause/toggle_music");
            Assert.Equal(0f, GameObject.FindGameObjectWithTag("AudioManager").GetComponent<stick.utils.AudioManager>().MusicVolume);

            // Resume must close the pause dialog, so Find gives null, and gold must grow again.
            p.Do("click Canvas/dialog_pause/btn_resume", "wait 10");
            Assert.Null(p.Find("Canvas/dialog_pause"));
            Assert.True(left.Gold > gold);

            // Exit opens a confirmation dialog inside the pause dialog; cancelling it must keep
            // the battle running, shown by gold still growing.
            p.Do("click Canvas/btn_pause", "click Canvas/dialog_pause/btn_exit");
            Assert.Contains("确定要退出", p.Text("Canvas/dialog_pause/DialogNormal(Clone)/img_bg/text_prompt"));
            p.Do("click Canvas/dialog_pause/DialogNormal(Clone)/img_bg/btn_cancle");
            gold = left.Gold;
            p.Do("wait 10");
            Assert.True(left.Gold > gold);

            left.Gold = 1000;
            // Retry with two queued units must reload GameScene_0 with an empty queue; the king is
            // looked up again after the reload, and its gold must equal the server's initial gold
            // for the level.
            p.Do("click " + Train + "1", "click " + Train + "1", "click Canvas/btn_pause", "click Canvas/dialog_pause/btn_retry");
            Assert.Equal("GameScene_0", SceneManager.GetActiveScene().name);
            Assert.Equal("0", p.Text(Train + "1/text_count"));
            Assert.Equal(Server.getInstance().getInitGold(GameTmpConfigure.getInstance().getCurrentLevelID(), true), p.King(true).Gold);

            // Exit confirmed with OK must return to GameMap without advancing the save's
            // currLevel.
            p.Do("click Canvas/btn_pause", "click Canvas/dialog_pause/btn_exit", "click Canvas/dialog_pause/DialogNormal(Clone)/img_bg/btn_ok");
            Assert.Equal("GameMap", SceneManager.GetActiveScene().name);
            Assert.Equal(0, Server.getInstance().getGameProgress(save).currLevel);
        }

        [Fact]
        public void AWinSavesTheNextLevelTheRewardAPointAndTheTimeOnce()
        {
            Player p = Player.InBattle(out int save);
            LevelConfigure level = XMLConfigure.getInstance().getLevelConfigureById(GameTmpConfigure.getInstance().getCurrentLevelID());
            int diamond = Server.getInstance().getDiamond();
            p.Do("wait 20");
            // The enemy king falls after 20 seconds; the later blow to the left king must not turn
            // the win into a loss.
            p.King(false).beAttack(100000, null);
            p.Do("wait 0.1");
            p.King(true).beAttack(100000, null);
            p.Do("wait 0.1");

            Assert.Equal(level.str_succ, p.Text(Result + "img_prompt/text"));
            Assert.Equal(level.reward.ToString(), p.Text(Result + "img_diamond/text"));
            // The time text must read 20, the seconds waited before the enemy fell.
            Assert.Equal("20", p.Text(Result + "img_time/text"));
            Assert.NotNull(p.Find(Result + "btn_next"));
            // A win shows only the next button of the three checked here, not retry or double.
            Assert.Null(p.Find(Result + "btn_retry"));
            Assert.Null(p.Find(Result + "btn_double"));
            p.Restart();
            game_progress progress = Server.getInstance().getGameProgress(save);
            // After Restart the save must hold level 1, 4 upgrade points and time 20, and diamonds
            // must rise by the reward exactly once, e.g. 100 plus a reward of 30 gives 130.
            Assert.Equal(1, progress.currLevel);
            Assert.Equal(4, progress.upgradePoint);
            Assert.Equal(20, progress.time);
            Assert.Equal(diamond + level.reward, Server.getInstance().getDiamond());
        }

        [Fact]
        public void ALossSavesOnlyTheTimeAndItsButtonsRetryOpenTheShopAndReturnToTheMap()
        {
            Player p = Player.InBattle(out int save);
            LevelConfigure level = XMLConfigure.getInstance().getLevelConfigureById(GameTmpConfigure.getInstance().getCurrentLevelID());
            int diamond = Server.getInstance().getDiamond();
            p.Do("wait 5");
            p.King(true).beAttack(100000, null);
            p.Do("wait 0.1");
            // The left king falls after five seconds: the fail text, a reward of 0 and no next
            // button are expected.
            Assert.Equal(level.str_fail, p.Text(Result + "img_prompt/text"));
            Assert.Equal("0", p.Text(Result + "img_diamond/text"));
            Assert.Null(p.Find(Result + "btn_next"));

            // The shop opened from the result must show the server's diamond count; returning and
            // pressing retry must close the result dialog.
            p.Do("click " + Result + "btn_shop");
            Assert.Equal(diamond.ToString(), p.Text("Canvas/ui_shop/top/img_diamond/text"));
            p.Do("click Canvas/ui_shop/top/btn_return", "click " + Result + "btn_retry");
            Assert.Null(p.Find("Canvas/dialog_result"));

            // A second loss and the home button go to GameMap; after Restart the level stays 0,
            // the saved time is the 5 seconds of the first battle, and diamonds are unchanged.
            p.King(true).beAttack(100000, null);
            p.Do("wait 0.1", "click " + Result + "btn_home");
            Assert.Equal("GameMap", SceneManager.GetActiveScene().name);
            p.Restart();
            Assert.Equal(0, Server.getInstance().getGameProgress(save).currLevel);
            Assert.Equal(5, Server.getInstance().getGameProgress(save).time);
            Assert.Equal(diamond, Server.getInstance().getDiamond());
        }
    
        [Fact]
        public void TheEnemyBuysItsNextStageThenAttacksAndCallsItsReinforcementOnce()
        {
            Player p = Player.InBattle(out int save);
            IKing left = p.King(true), right = p.King(false);
            LevelConfigure level = XMLConfigure.getInstance().getLevelConfigureById(GameTmpConfigure.getInstance().getCurrentLevelID());
            var before = new Dictionary<RoleType, int>();
            foreach (StageItem item in level.reinforcement)
                before[item.type] = Units(false, item.type).Count;
            // The enemy statue is brought down to 40% of its HP and the left side uses the
            // WarriorArcher prop three times, after which the reinforcement must arrive within 1.5
            // seconds of the attack order, adding each item's count to that type's earlier count.
            right.beAttack(right.TotalHP * 0.6f, null);
            for (int i = 0; i < 3; i++)
                left.useProp(PropType.WarriorArcher);
            p.Do("click Canvas/panel_instruction/btn_attack", "wait 1.5");
            foreach (StageItem item in level.reinforcement)
                Assert.Equal(before[item.type] + item.count, Units(false, item.type).Count);

            // With 5000 gold the enemy gets up to thirty one-second waits to switch to Attack, and
            // by then it must hold at least the counts of stage 1.
            right.Gold = 5000;
            for (int second = 0; second < 30 && right._currInstruction != Instruction.Attack; second++)
                p.Do("wait 1");
            Assert.Equal(Instruction.Attack, right._currInstruction);
            foreach (StageItem item in level.stageInfo[1])
                Assert.True(Units(false, item.type).Count >= item.count);
        }

        [Fact]
        public void MinersBringGoldHomeOnTopOfTheStatuesIncome()
        {
            Player p = Player.InBattle(out int save);
            IKing left = p.King(true);
            // The baseline takes off the miner's price, so gold must beat the statue's income
            // alone; e.g. 500 gold, price 100 and rate 5 must end above 600 after 40 seconds.
            int gold = left.Gold - left.getTrainInfo(RoleType.Miner).price;
            p.Do("click " + Train + "0", "wait 40");
            Assert.True(left.Gold > gold + left.GoldRate * 40);

            // Nine miners share four mines two by two, the ninth going back to the first.
            left.Gold = 1000;
            // Eight more clicks make nine miners; the attack order after 30 seconds must not
            // produce output containing Exception.
            for (int i = 0; i < 8; i++)
                p.Do("click " + Train + "0");
            p.Do("wait 30");
            Assert.DoesNotContain("Exception", p.Do("click Canvas/panel_instruction/btn_attack", "wait 2"));
        }

        [Fact]
        public void AWarriorStabsOncePerAttackRate()
        {
            Player p = Player.InBattle(out int save);
            IKing right = p.King(false);
            LevelConfigure level = XMLConfigure.getInstance().getLevelConfigureById(GameTmpConfigure.getInstance().getCurrentLevelID());
            // Every first-stage enemy is killed with subHP so the warrior meets only the statue.
            foreach (StageItem item in level.stageInfo[0])
                foreach (IRole enemy in Units(false, item.type))
                    enemy.subHP(100000);
            IRole warrior = p.King(true).addSoliderToKing(RoleType.Warrior);
            p.Do("click Canvas/panel_instruction/btn_attack", "wait 25");
            float hp = right.CurrHP;
            p.Do("wait 6");
            Assert.True(hp - right.CurrHP > 0);
            // Damage over six seconds must be positive and at most one hit per AttackRate plus one
            // more at the edge; e.g. Damage 10 and AttackRate 1.5 allow at most 10 * (4 + 1) = 50.
            Assert.True(hp - right.CurrHP <= warrior.Damage * (6 / warrior.AttackRate + 1));
        }

        [Fact]
        public void DebuffsSlowKnockBackAndHurtUntilTheyRunOut()
        {
            Player p = Player.InBattle(out int save);
            IRole role = p.King(true).addSoliderToKing(RoleType.Giant);
            role.beAttack(1, null);     // hit in the frame it appears, before its Start
            p.Do("wait 0.1");
            float speed = role.MoveSpeed, hp = role.CurrHP;
            // A Slow of -0.5 for 2 seconds, applied at once by updating the buff lists and role
            // info, must halve MoveSpeed; 3.5 seconds later it must be back.
            role.beAttack(0, new List<Debuff> { BuffFactory.buildDebuff(DebuffType.Slow, DamageType.Magic, -0.5f, 2) });
            role.update_buff_debuff_list();
            role.updateRoleInfo();
            Assert.Equal(speed / 2, role.MoveSpeed, 3);
            p.Do("wait 3.5");
            Assert.Equal(speed, role.MoveSpeed, 3);

            // Damage equal to Armor plus AdditionalHarm of 30 + Armor must cost exactly 30 HP
            // together.
            role.beAttack(role.Armor, new List<Debuff> { BuffFactory.buildDebuff(DebuffType.AdditionalHarm, DamageType.Magic, 30 + role.Armor) });
            Assert.Equal(hp - 30, role.CurrHP, 3);
            // A debuff that runs out in a tick does not make the next one miss it.
            role.beAttack(0, new List<Debuff> { BuffFactory.buildDebuff(DebuffType.Slow, DamageType.Magic, -0.5f, 0), BuffFactory.buildDebuff(DebuffType.Dot, DamageType.Magic, 10 + role.Armor, 5) });
            // One dot tick of 10 + Armor must cost a net 10, so HP ends 40 below the recorded
            // value.
            role.update_dot_buff();
            Assert.Equal(hp - 40, role.CurrHP, 3);

            // A statue's dot hurts once a second until it runs out.
            IKing right = p.King(false);
            hp = right.CurrHP;
            // A dot of 10 for 2 ticks must cost the statue exactly 20 within five seconds.
            right.beAttack(0, new List<Debuff> { BuffFactory.buildDebuff(DebuffType.Dot, DamageType.Magic, 10, 2) });
            p.Do("wait 5");
            Assert.Equal(hp - 20, right.CurrHP, 3);
            role = p.King(true).addSoliderToKing(RoleType.Swordsman);
            p.Do("wait 2");
            Vector3 at = role.transform.position;
            // A fresh swordsman is stunned with a point one unit to its right and a force of 1; a
            // second later it must be over half a unit left of where it stood.
            role.beAttack(0, new List<Debuff> { BuffFactory.buildDebuff(DebuffType.Stun, DamageType.Physical, 0) }, new List<Vector3> { at + Vector3.right }, 1f);
            p.Do("wait 1");
            Assert.True(role.transform.position.x < at.x - 0.5f);
        }
    }
}
