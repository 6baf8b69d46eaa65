using System;
using System.Collections.Generic;
using System.Linq;
using Priratix;
using UnityEngine;
using Xunit;

namespace Forest.Tests
{
    public class DataTests
    {
        public class Record
        {
            public string symbol { get; set; }
            int hidden { get; set; }
            public int Hidden { get { return hidden; } }
            public UnitGroupMask group { get; set; }
            public CellRange range { get; set; }
            public List<UnitAction> actions { get; set; }
            public int missing { get; set; } = 7;
        }

        [Fact]
        public void ReaderFillsRecordsByTheirExactNamesAndRefusesADuplicateKey()
        {
            var text = @"{""type"":""gzprpj"",""version"":1,""records"":[
                {""symbol"":""a"",""hidden"":3,""group"":""Human, Flying"",""range"":""Front2"",""actions"":[{""condition"":""TouchDamage"",""action"":""CounterHalf"",""cookie"":""x""}],""unknown"":1,""Symbol"":""ignored""},
                {""symbol"":""b""}]}";
            var sheet = PropertySheetReader.Read<string, Record>("test", text);
            var a = sheet.Records["a"];
            Assert.Equal(3, a.Hidden);
            Assert.Equal(UnitGroupMask.Human | UnitGroupMask.Flying, a.group);
            Assert.Equal(CellRange.Front2, a.range);
            Assert.Equal(UnitActionKind.CounterHalf, a.actions.Single().action);
            Assert.Equal(7, sheet.Records["b"].missing);
            Assert.Null(sheet.Records["b"].actions);
            Assert.Equal(new[] { "a", "b" }, sheet.Records.Select(r => r.symbol));
            Assert.Throws<KeyNotFoundException>(() => sheet.Records["c"]);
            Assert.Throws<InvalidOperationException>(() => PropertySheetReader.Read<string, Record>("test", text.Replace(@"""symbol"":""b""", @"""symbol"":""a""")));
        }

        /// <summary>Every message label the code names (the keys of units, quests and chapters are checked from the sheets).</summary>
        static readonly string[] Labels = {
            "ap_shortness_notice", "boost_confirm", "complete_acount_move", "confirm_retire", "dialogue_charaget_over", "dialogue_shop_cancel",
            "dialogue_shop_error", "dialogue_shop_restore", "dialogue_shop_update", "explain_gacha", "game_start_confirm", "guidance_difficulty",
            "guidance_gacha1", "guidance_gacha2", "guidance_gacha3", "guidance_gacha4", "guidance_stageopen", "info_awakening", "info_levelcap_open",
            "info_maxAP_gain", "invalid_acount_move_id", "network_comn_force_retry", "network_force_retry", "network_maintenance", "network_restart",
            "network_retry", "network_user_not_found", "princess_empty_notice", "regulation", "release_encyciopedia", "release_high_level",
            "release_next_level", "release_shop", "shop_jump", "user_data_delete_confirm", "user_data_deleted", "ap_heal_confirm", "continue_confirm",
            "gacha_confirm", "acount_move_id_input", "chapter10_ending", "difficulty_normal", "difficulty_hard", "difficulty_hell", "tweet_pause",
            "tweet_newget", "tweet_gradeup", "tweet_powerup", "tweet_encyclopedia", "tutorial_1_1", "tips_trap" };

        [Fact]
        public void ShippedSheetsAndMessagesLoadWithEverythingTheGameReads()
        {
            TestHost.Run(LoadAndCheck);
        }

        IEnumerable<IAction> LoadAndCheck(Scene scene)
        {
            foreach (var step in TestHost.LoadData(scene)) { yield return step; }
            var props = PropertyManager.Instance;
            var messages = MessageManager.Instance.Messages;
            foreach (var se in new[] { "enter", "back", "open", "close", "open_tutorial", "login_bonus", "unit_level_up", "plate_move2_32k" }) {
                Assert.Equal("se", props.SEPropertySheet.Records[se].assetBundle);
            }
            foreach (var bgm in new[] { "home", "result", "stageSelect" }) { Assert.Equal("bgm", props.BGMPropertySheet.Records[bgm].assetBundle); }
            Assert.Equal(7, props.ClassPropertySheet.Records.Count);
            foreach (var symbol in new[] { "default", "poisonSlip", "fireSlip" }) { Assert.NotNull(props.AttackPropertySheet.Records[symbol]); }
            foreach (var symbol in new[] { "first", "x1", "x11", "premium_x1", "premium_x11" }) { Assert.True(props.GachaPropertySheet.Records[symbol].count > 0); }
            foreach (var symbol in new[] { "ap_heal", "boost", "continue" }) { Assert.True(props.JemCostPropertySheet.Records[symbol].jemCost > 0); }
            Assert.Equal(0, props.ShopItemPropertySheet.Records["banner_off"].TotalCount);
            Assert.Equal("level_10_5", props.ChapterPropertySheet.Records[10].levels[4]);
            foreach (var chapter in props.ChapterPropertySheet.Records) {
                Assert.Equal(5, chapter.levels.Count);
                Assert.Equal("第" + chapter.chapter + "章", messages[chapter.messageLabel].ScenarioNumber().ToString());
                foreach (var level in chapter.levels) { Assert.Equal(chapter.chapter, props.QuestPropertySheet.Records[level].chapter); }
            }
            Assert.Equal("1-1 森の入口", props.QuestPropertySheet.Records["level_1_1"].name);
            Assert.Equal("姫", props.UnitPropertySheet.Records["hime"].name);
            Assert.Equal("princess", props.UnitPropertySheet.Records["hime"].Class.symbol);
            Assert.Equal("スライム", props.UnitPropertySheet.FindByShortName("e_sl").name);
            Assert.True(props.UnitPropertySheet.Records.Count(u => u.rarity > 0) >= 8);
            Assert.True(props.UnitPropertySheet.Records["dragon"].boss);
            foreach (var label in Labels) { Assert.True(messages.ContainsLabel(label), label); }
            Assert.Equal(Color.white, MessageManager.Instance.ColorTable.Records["default"].value);
        }

        [Fact]
        public void ShippedLevelReadsAndUnitStatusAndLevelFollowTheExpTable()
        {
            PropertySheet<int, LevelData> level = null;
            TestHost.Run(scene => ReadLevel(scene, l => level = l));
            Assert.Equal(3, level.Records.Count);
            var boss = level.Records[3].enemies.Last();
            Assert.Equal("dragon", boss.enemyType);
            Assert.Equal(Direction.Down, boss.direction);
            Assert.Equal(3, boss.level.Count);

            var generation = PropertyManager.Instance.UnitPropertySheet.Records["knight"].GetUnitGeneration(1);
            Assert.Equal(130 + (1300 - 130) / 100, StatusCalculator.CalcMaxHp(1, generation.hp1, generation.hp100));
            var top = PropertyManager.Instance.UnitPropertySheet.Records["knight"].GetUnitGeneration(100);
            Assert.Equal(50, top.level);
            Assert.Equal(1600, StatusCalculator.CalcMaxHp(100, top.hp1, top.hp100));
            Assert.Equal(0, LevelCalculator.CalcNeadedExp(1));
            Assert.Equal(98010, LevelCalculator.CalcNeadedExp(100));
            Assert.Equal(1, LevelCalculator.CalcLevel(9));
            Assert.Equal(2, LevelCalculator.CalcLevel(10));
            Assert.Equal(99, LevelCalculator.CalcLevel(98009));
            Assert.Equal(100, LevelCalculator.CalcLevel(200000));
        }

        IEnumerable<IAction> ReadLevel(Scene scene, Action<PropertySheet<int, LevelData>> result)
        {
            yield return PropertyManager.Instance.Initialize(scene);
            var read = LevelDataReader.Read((SceneBase)scene, "level_1_5");
            yield return read;
            result(read.Result);
        }
    }
}
