using System.Linq;
using Priratix;
using UnityEngine;
using Xunit;
using static Forest.Player.ScreenText;

namespace Forest.Tests
{
    /// <summary>The quest scenes as the Player plays them: the battle's HUD, the continue offer, the shows after a battle.</summary>
    public class QuestTests
    {
        const string DialogOk = "MessageDialog/window/buttons/button0";

        [Fact]
        public void TheWaveIsLaidOutATouchSlidesAMemberTheBombFiresAndPauseRetireGivesUp()
        {
            using (var game = new TestHost.PlayedGame())
            {
                StartTests.FirstRun(game);
                StartTests.ToFirstBattle(game);
                game.Tap("GameHUD/button_pause");
                game.Wait(0.5f);
                Assert.False(Tap("GameHUD/button_play"));
                Assert.Equal(0f, Time.timeScale);
                var manager = GameManager.Instance;
                Assert.Equal(new[] { "slime", "goblin" }, manager.Enemies.Select(e => e.Property.symbol));
                Assert.Equal(new Location(8, 0), manager.Enemies.First().Location);
                Assert.Equal(Direction.Up, manager.Enemies.Last().Direction);

                // the pause menu's way back, then a slide into the empty centre
                game.Tap("pauseMenu/window/button_back");
                SlideIntoTheCentre(game);

                game.Tap("GameHUD/bomb/button_bomb");
                Assert.Equal(2, manager.BombCount);
                Assert.True(GameView.Instance.ExtraAttackIsRunning);
                game.Until(() => !GameView.Instance.ExtraAttackIsRunning, 10f, "the end of the extra attack");
                Assert.Contains(manager.Enemies, e => e.Hp < e.Status.MaxHp);

                game.Tap("GameHUD/button_pause");
                game.Tap("pauseMenu/window/button_escape");
                game.Tap(DialogOk);
                game.Until(() => manager.Result == EndKind.GiveUp, 10f, "the give-up");
                game.WaitFor("1-1 森の入口");
                Assert.Equal(0, UserDataManager.Instance.StageClearInfos["level_1_1"].GetLevelClearInfo(Difficulty.Normal).ClearCount);
            }
        }
    
        /// <summary>A touch from above the empty centre into it slides the member there into the centre.</summary>
        internal static void SlideIntoTheCentre(TestHost.PlayedGame game)
        {
            var manager = GameManager.Instance;
            var centre = new Location(0, 0);
            game.Until(() => manager.InputEnable, 10f, "the battle's input");
            Assert.DoesNotContain(manager.Party.Members, m => m.Location == centre);
            var screen = GlobalView.Instance.MainCamera.WorldToScreenPoint(Vector3.zero);
            EngineHost.Touch(new Vector2(screen.x, screen.y + 200f), new Vector2(screen.x, screen.y));
            game.Until(() => manager.Party.Members.Any(m => m.Location == centre), 5f, "a member in the centre");
        }

        [Fact]
        public void ADefeatOffersToContinueWhichRevivesThePartyForJemsAndGivingUpEndsTheQuest()
        {
            // Hell, where the enemies are far stronger than a new party
            var cleared = new KiiCorp.Cloud.Storage.ServerCode.LevelRecord { tryCount = 1, clearCount = 1, starMask = 7 };
            using (var game = MenuTests.Veteran(user => user.clears["level_1_2"] = new[] { cleared, cleared, new KiiCorp.Cloud.Storage.ServerCode.LevelRecord() }))
            {
                game.Tap("HomeUI/button_stage_select");
                game.Tap("chapterList/list/listButton");
                game.Tap("levelList/difficulty/hell");
                game.Tap("1-2 小道");
                game.Tap("出撃");
                game.Tap("PartyOrganizeMenu/button_ok");
                game.Tap("gameStartConfirm/window/button_ok");
                game.Tap("TipsWindow/window/button_ok");
                Assert.Equal(Difficulty.Hell, Priratix.Application.Instance.RootScene.TraverseSceneTree().OfType<GameScene>().Single().Difficulty);
                game.Tap("continue_window/lose_window/button_continue", 900f);
                game.Tap("jemUseConfirm/window/button_ok");
                game.Until(() => UserDataManager.Instance.BasicInfo.NumberOfMagicJems == 5, 10f, "the continue's jems");
                game.Until(() => GameManager.Instance.IsRunning && GameManager.Instance.Party.Members.All(m => m.Hp == m.Status.MaxHp), 60f, "the revived party");
                game.Tap("continue_window/lose_window/button_give_up", 900f);
                game.WaitFor("1-2 小道");
                Assert.Equal(5, UserDataManager.Instance.BasicInfo.NumberOfMagicJems);
                Assert.Equal(0, UserDataManager.Instance.StageClearInfos["level_1_2"].GetLevelClearInfo(Difficulty.Hell).ClearCount);
            }
        }
    
        [Fact]
        public void AnEnemyIconsKillAnimationEndsWhenItsParticlesDo()
        {
            TestHost.Run(KillAnimations);
        }

        System.Collections.Generic.IEnumerable<IAction> KillAnimations(Scene scene)
        {
            yield return scene.LoadAssetBundle("ui/game");
            var load = scene.LoadAsset<GameObject>("ui/game", "GameHUD");
            yield return load;
            var hud = scene.InstantiateGameObject(load.Result, null);
            hud.GetComponent<GameHUD>().enabled = false;
            var icons = new EnemyCounterIconInterface[] { hud.GetComponentInChildren<EnemyCounterIcon>(), hud.GetComponentInChildren<BossCounterIcon>() };
            foreach (var icon in icons)
            {
                icon.Setup(true, true);
                icon.PlayKillAnimation();
            }
            // the icon fades in 0.3 s, its particles play for 1 s
            yield return new Timer(0.5f);
            Assert.All(icons, icon => Assert.True(icon.IsActive));
            yield return new Timer(0.7f);
            Assert.All(icons, icon => Assert.False(icon.IsActive));
        }

        [Fact]
        public void TheAwakeningShowAndTheUnitGainShowRunToTheirEnd()
        {
            TestHost.Run(AwakeningAndGain, 20000);
        }

        System.Collections.Generic.IEnumerable<IAction> AwakeningAndGain(Scene scene)
        {
            foreach (var step in TestHost.AsMainScene(scene)) { yield return step; }
            var unit = UserDataManager.Instance.Units["swordman"];
            unit.Awakeness = 1;
            var shown = new string[3];
            new CoroutineProcessor(Awaken(shown));
            yield return new UnitAwakeScene(unit);
            Assert.Equal(unit.Property.name, shown[0]);
            // each screen's tweet: the awakening's power-up, the gain of an awakened unit its awakening
            Assert.Equal(MessageManager.Instance.Messages["tweet_powerup"].Texts[0].Tokens.ToPlainText(unit.Property.name), shown[1]);

            new CoroutineProcessor(Gain(shown));
            yield return new UnitGainScene(unit);
            Assert.False(Shows("menu_get_unit/button_next"));
            Assert.Equal(MessageManager.Instance.Messages["tweet_gradeup"].Texts[0].Tokens.ToPlainText(unit.Property.name), shown[2]);
        }

        static System.Collections.Generic.IEnumerable<IAction> Awaken(string[] shown)
        {
            yield return new Until(() => Shows("menu_awakening/button_next"));
            shown[0] = TextOf("unit_parameters/window/name");
            foreach (var step in Tweet("menu_awakening/tweet/tweet_button", shown, 1)) { yield return step; }
            foreach (var step in TestHost.TapWhenShown("menu_awakening/button_next")) { yield return step; }
        }

        static System.Collections.Generic.IEnumerable<IAction> Gain(string[] shown)
        {
            yield return new Until(() => Shows("gacha/guide"));
            EngineHost.Touch(new Vector2(320f, 500f), new Vector2(320f, 500f));
            foreach (var step in Tweet("menu_get_unit/tweet/tweet_button_gacha", shown, 2)) { yield return step; }
            foreach (var step in TestHost.TapWhenShown("menu_get_unit/button_next")) { yield return step; }
        }

        /// <summary>Taps a tweet button and keeps the text that its share intent posts.</summary>
        static System.Collections.Generic.IEnumerable<IAction> Tweet(string button, string[] shared, int index)
        {
            var intents = NativeAndroid.UnityPlayer.currentActivity.StartedIntents;
            var before = intents.Count;
            foreach (var step in TestHost.TapWhenShown(button)) { yield return step; }
            yield return new Until(() => intents.Count > before);
            shared[index] = (string)((NativeAndroid.Intent)intents.Last().Extras["android.intent.extra.INTENT"]).Extras["android.intent.extra.TEXT"];
        }
    }
}
