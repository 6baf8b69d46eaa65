using System.Linq;
using Priratix;
using UnityEngine;
using Xunit;
using static Forest.Player.ScreenText;

namespace Forest.Tests
{
    /// <summary>The start as the Player joins it: boot, title, account, Home and the menus reached from Home.</summary>
    public class StartTests
    {
        /// <summary>A new player on a new data folder: title, terms, a new account and the login bonus, then Home.</summary>
        internal static void FirstRun(TestHost.PlayedGame game)
        {
            game.WaitFor("TOUCH TO START");
            game.Tap("TitleUI");
            game.Tap("termsofuse_window/window/button_ok");
            game.WaitFor("LoginBonus/window/button_ok");
            Assert.True(Shows("1"));
            game.Tap("LoginBonus/window/button_ok");
            game.WaitFor("HomeUI/button_stage_select");
        }

        [Fact]
        public void AFirstRunMakesTheAccountAndALaterRunLogsInWithItWithoutAnotherBonusThatDayAndWithOneTheNextDay()
        {
            string dataPath, token;
            using (var game = new TestHost.PlayedGame())
            {
                FirstRun(game);
                dataPath = game.DataPath;
                token = PlayerPrefs.GetString("accessToken");
                Assert.False(string.IsNullOrEmpty(token));
                Assert.Equal(1, UserDataManager.Instance.BasicInfo.NumberOfMagicJems);
            }
            using (var game = new TestHost.PlayedGame(dataPath))
            {
                game.WaitFor("TOUCH TO START");
                game.Tap("TitleUI");
                game.WaitFor("HomeUI/button_stage_select");
                Assert.False(Shows("termsofuse_window/window/button_ok"));
                Assert.False(Shows("LoginBonus/window/button_ok"));
                Assert.Equal(token, PlayerPrefs.GetString("accessToken"));
                Assert.Equal(1, UserDataManager.Instance.BasicInfo.NumberOfMagicJems);
                const long day = 86400000;
                game.EditUser(user => { user.lastLoginTime -= day; user.loginSeriesBeginTime -= day; });
            }
            using (var game = new TestHost.PlayedGame(dataPath))
            {
                game.WaitFor("TOUCH TO START");
                game.Tap("TitleUI");
                game.WaitFor("LoginBonus/window/button_ok");
                Assert.True(Shows("1"));
                game.Tap("LoginBonus/window/button_ok");
                game.WaitFor("HomeUI/button_stage_select");
                game.Wait(2f);
                Assert.False(Shows("LoginBonus/window/button_ok"));
                Assert.Equal(2, UserDataManager.Instance.BasicInfo.NumberOfMagicJems);
            }
        }
    
        const string DialogOk = "MessageDialog/window/buttons/button0";

        /// <summary>From Home's stage button: chapter 1's story, level select, 1-1 on Normal, the tips.</summary>
        internal static void ToFirstBattle(TestHost.PlayedGame game)
        {
            game.Tap("HomeUI/button_stage_select");
            game.WaitFor("第1章 はじまりの森");
            game.Tap("スキップ");
            game.Tap("次へ");
            game.Tap("chapterList/list/listButton");
            game.Tap(DialogOk);
            game.Tap("1-1 森の入口");
            game.Tap("出撃");
            game.Tap("TipsWindow/window/button_ok");
        }

        [Fact]
        public void TheQuestFromHomeIsFoughtScoredAndEndsBackHomeAndTheChapterStoryPlaysOnce()
        {
            using (var game = new TestHost.PlayedGame())
            {
                FirstRun(game);
                ToFirstBattle(game);
                game.WaitFor("GameHUD/bomb/button_bomb");
                game.WaitFor("menu_result_01_new/congrats", 600f);
                var clear = UserDataManager.Instance.StageClearInfos["level_1_1"].GetLevelClearInfo(Difficulty.Normal);
                Assert.Equal(1, clear.ClearCount);
                game.WaitFor("menu_result_01_new/window/item_0/treasure_result/star_on");
                game.Tap("次へ");
                game.WaitFor("menu_result_02/window_result/message_plate/oya3/TotalExp/number");
                Assert.Equal(50, UserDataManager.Instance.Units["swordman"].Exp);
                game.Tap("次へ");
                game.Tap(DialogOk);
                game.Tap(DialogOk);
                game.Tap(DialogOk);
                Assert.True(Object.FindObjectsOfType<UnityEngine.UI.Toggle>().Single(t => t.name == "hard").interactable);
                game.Tap("backButton/button_back");
                game.Wait(1f);
                game.Tap("backButton/button_back");
                game.Tap("HomeUI/button_stage_select");
                game.WaitFor("chapterList/list/listButton");
                Assert.False(Shows("scenarioMessageWindow/window/button"));
            }
        }
    
        static void EnterMovingId(TestHost.PlayedGame game, string id)
        {
            game.Tap("menu_option/button_load");
            foreach (var digit in id) { game.Tap("numericInputWindow/window/keys/" + digit); }
            game.Tap("numericInputWindow/window/button_ok");
        }

        [Fact]
        public void OptionsMuteTheMusicAndMoveTheAccountByItsIdToAnotherDataFolderButNotByAWrongId()
        {
            string id, token, server;
            using (var game = new TestHost.PlayedGame())
            {
                FirstRun(game);
                game.Tap("HomeUI/under/button_option");
                game.Tap("menu_option/sound/button_off");
                game.Wait(2f);
                Assert.True(UserDataManager.Instance.BasicInfo.Mute);
                Assert.Equal(0.0, SoundManager.Instance.CurrentBGM.volume, 3);
                game.Tap("backButton/button_back");
                game.WaitFor("HomeUI/button_stage_select");
                game.Tap("HomeUI/under/button_option");
                game.Tap("menu_option/button_save");
                game.WaitFor("movingIDDialog/window/button_ok");
                id = TextOf("movingIDDialog/window/id");
                game.Tap("movingIDDialog/window/button_ok");
                token = PlayerPrefs.GetString("accessToken");
                server = System.IO.Path.Combine(game.DataPath, "kii-server");
            }
            using (var game = new TestHost.PlayedGame())
            {
                foreach (var file in System.IO.Directory.GetFiles(server))
                {
                    var copy = System.IO.Path.Combine(game.DataPath, "kii-server", System.IO.Path.GetFileName(file));
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(copy));
                    System.IO.File.Copy(file, copy);
                }
                FirstRun(game);
                Assert.NotEqual(token, PlayerPrefs.GetString("accessToken"));
                game.Tap("HomeUI/under/button_option");
                var wrong = id == "11111111" ? "22222222" : "11111111";
                EnterMovingId(game, wrong);
                game.WaitFor(DialogOk);
                Assert.Contains(wrong, TextOf("MessageDialog/window/body"));
                game.Tap(DialogOk);
                EnterMovingId(game, id);
                game.Tap(DialogOk);
                game.WaitFor("TOUCH TO START");
                Assert.Equal(token, PlayerPrefs.GetString("accessToken"));
                game.Tap("TitleUI");
                game.WaitFor("HomeUI/button_stage_select");
            }
        }

        [Fact]
        public void CreditsOpenAndGoBackAndTheBackKeyAsksBeforeQuitting()
        {
            using (var game = new TestHost.PlayedGame())
            {
                FirstRun(game);
                game.Tap("HomeUI/under/button_credit");
                game.WaitFor("menu_staff/title");
                game.Tap("backButton/button_back");
                game.WaitFor("HomeUI/button_stage_select");
                Assert.False(Shows("menu_staff/title"));
                EngineHost.PressKey(KeyCode.Escape);
                game.Tap("キャンセル");
                game.Wait(1f);
                Assert.False(EngineHost.QuitRequested);
                EngineHost.PressKey(KeyCode.Escape);
                game.Tap("終了");
                game.Until(() => EngineHost.QuitRequested, 5f, "the quit");
            }
        }
    
        [Fact]
        public void TheEndingPlaysOnceLevel10_5IsCleared()
        {
            using (var game = MenuTests.Veteran(user =>
            {
                user.eventFlags = new[] { 0x3FF, 0x1FE };
                foreach (var level in PropertyManager.Instance.QuestPropertySheet.Records.Where(q => q.symbol != "level_10_5"))
                {
                    user.clears[level.symbol] = new[] { new KiiCorp.Cloud.Storage.ServerCode.LevelRecord { tryCount = 1, clearCount = 1, starMask = 7 }, new KiiCorp.Cloud.Storage.ServerCode.LevelRecord(), new KiiCorp.Cloud.Storage.ServerCode.LevelRecord() };
                }
            }))
            {
                game.Tap("HomeUI/button_stage_select");
                game.Tap("第10章");
                game.Tap("10-5 主の間");
                game.Tap("出撃");
                game.Tap("PartyOrganizeMenu/button_ok");
                game.Tap("gameStartConfirm/window/button_ok");
                game.Tap("TipsWindow/window/button_ok");
                // the battle itself is another test's: here the enemies fall as they come
                game.Until(() =>
                {
                    var manager = GameManager.Instance;
                    if (manager.IsRunning)
                    {
                        foreach (var enemy in manager.ActiveEnemies.ToList()) { enemy.Damage(manager.Party.Members.OfType<Princess>().First(), null, 999999); }
                    }
                    return Shows("menu_result_01_new/congrats");
                }, 900f, "the win");
                game.Tap("次へ", 60f);
                game.Tap("次へ", 120f);
                // the treasure unit, and a captured one if the capture came, join first
                var frame = 0;
                game.Until(() =>
                {
                    if (++frame % 30 == 0 && Shows("gacha/guide")) { EngineHost.Touch(new Vector2(320f, 500f), new Vector2(320f, 500f)); }
                    if (frame % 30 == 15 && Shows("menu_get_unit/button_next")) { Tap("menu_get_unit/button_next"); }
                    return Shows("終章 森の夜明け");
                }, 300f, "the ending");
                game.Tap("スキップ");
                game.Tap("次へ");
                game.Until(() => UserDataManager.Instance.BasicInfo.GetEventFlag(EventFlags.MainScenarioEnding), 10f, "the ending's flag");
            }
        }
    }
}
