using System.Linq;
using Priratix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Forest.Player.ScreenText;

namespace Forest.Tests
{
    /// <summary>The menu screens between Home and a battle, as the Player reaches them.</summary>
    public class MenuTests
    {
        const string DialogOk = "MessageDialog/window/buttons/button0";
        const string DialogNo = "MessageDialog/window/buttons/button1";

        /// <summary>A player who has started on a new data folder (or the given game's), started again at Home with the
        /// server's data as the test edited it.</summary>
        static TestHost.PlayedGame AtHome(System.Action<KiiCorp.Cloud.Storage.ServerCode.UserRecord> edit, TestHost.PlayedGame first = null)
        {
            if (first == null)
            {
                first = new TestHost.PlayedGame();
                StartTests.FirstRun(first);
            }
            first.EditUser(edit);
            first.Dispose();
            var game = new TestHost.PlayedGame(first.DataPath);
            game.WaitFor("TOUCH TO START");
            game.Tap("TitleUI");
            game.WaitFor("HomeUI/button_stage_select");
            return game;
        }

        static void ToLevelList(TestHost.PlayedGame game)
        {
            game.Tap("HomeUI/button_stage_select");
            game.Tap("スキップ");
            game.Tap("次へ");
            game.Tap("chapterList/list/listButton");
            game.Tap(DialogOk);
        }

        [Fact]
        public void LevelSelectLocksHardSendsAShortPlayerToTheShopOrHealsApWithJemsAndStartsTheLevel()
        {
            var shortOfJems = AtHome(user => { user.apAtLastUpdate = 2; user.giftJems = 0; });
            ToLevelList(shortOfJems);
            Assert.False(Object.FindObjectsOfType<Toggle>().Single(t => t.name == "hard").interactable);
            shortOfJems.Tap("1-1 森の入口");
            shortOfJems.Tap(DialogOk);
            shortOfJems.WaitFor(DialogNo);
            Assert.Equal(MessageManager.Instance.Messages["shop_jump"].Texts[0].Tokens.ToPlainText(), TextOf("MessageDialog/window/body"));
            using (var game = AtHome(user => user.giftJems = 6, shortOfJems))
            {
                ToLevelList(game);
                game.Tap("1-1 森の入口");
                game.Tap(DialogOk);
                game.Tap("jemUseConfirm/window/button_ok");
                game.Until(() => UserDataManager.Instance.BasicInfo.NumberOfMagicJems == 1, 10f, "the jems spent");
                Assert.Equal(52, UserDataManager.Instance.BasicInfo.CurrentAP);
                game.Tap("1-1 森の入口");
                game.Tap("出撃");
                game.WaitFor("TipsWindow/window/button_ok");
                var scene = Priratix.Application.Instance.RootScene.TraverseSceneTree().OfType<GameScene>().Single();
                Assert.Equal("level_1_1", scene.CurrentQuest.symbol);
                Assert.Equal(Difficulty.Normal, scene.Difficulty);
            }
        }
    
        /// <summary>A player past the first level and the free draw, with jems; the third saved party has no princess.</summary>
        internal static TestHost.PlayedGame Veteran(System.Action<KiiCorp.Cloud.Storage.ServerCode.UserRecord> more = null)
        {
            var game = AtHome(user =>
            {
                user.eventFlags = new[] { 1, 0x1FE };
                user.freeGachaEnd = true;
                user.giftJems = 10;
                user.clears["level_1_1"] = new[] { new KiiCorp.Cloud.Storage.ServerCode.LevelRecord { tryCount = 1, clearCount = 1, starMask = 7 }, new KiiCorp.Cloud.Storage.ServerCode.LevelRecord(), new KiiCorp.Cloud.Storage.ServerCode.LevelRecord() };
                if (more != null) { more(user); }
            });
            UserDataManager.Instance.Parties[2].Members[0] = "swordman";
            return game;
        }

        static string[] SavedParty(int id) { return UserDataManager.Instance.Parties[id].Members.ToArray(); }

        [Fact]
        public void OrganiseSwapsMembersByTouchChangesPartyRefusesOneWithoutThePrincessAndStartsBoostedWhereAMemberSlides()
        {
            using (var game = Veteran())
            {
                game.Tap("HomeUI/button_stage_select");
                game.Tap("chapterList/list/listButton");
                game.Tap("1-2 小道");
                game.Tap("出撃");
                game.WaitFor("PartyOrganizeMenu/button_ok");
                Assert.Equal("swordman", SavedParty(0)[1]);

                // swordman's panel, then the list slid to lancer
                game.Tap("PartyOrganizer/panel_1");
                game.WaitFor("characterSelect/button_ok");
                var swords = UnitListViewer.GetSortedUnitList("sword").Select(u => u.symbol).ToList();
                var slide = (swords.IndexOf("swordman") - swords.IndexOf("lancer")) * 150f;
                EngineHost.Touch(new Vector2(320f, 300f), new Vector2(320f + slide, 300f), 5);
                game.Wait(1f);
                game.Tap("characterSelect/button_ok");
                game.Until(() => SavedParty(0)[1] == "lancer", 10f, "the swap");
                Assert.Equal("swordman", SavedParty(0)[2]);
                game.WaitFor("PartyOrganizeMenu/button_next");
                Assert.Equal(75f, GlobalView.Instance.MainCamera.orthographicSize);

                game.Tap("PartyOrganizeMenu/button_next");
                game.Tap("PartyOrganizeMenu/button_next");
                game.Until(() => UserDataManager.Instance.BasicInfo.CurrentPartyID == 2, 10f, "the third party");
                game.Tap("PartyOrganizeMenu/button_ok");
                game.WaitFor(DialogOk);
                Assert.Equal(MessageManager.Instance.Messages["princess_empty_notice"].Texts[0].Tokens.ToPlainText(), TextOf("MessageDialog/window/body"));
                game.Tap(DialogOk);

                game.Tap("PartyOrganizeMenu/button_prev");
                game.Tap("PartyOrganizeMenu/button_prev");
                game.Until(() => UserDataManager.Instance.BasicInfo.CurrentPartyID == 0, 10f, "the first party");
                game.Tap("PartyOrganizeMenu/button_ok");
                game.Tap("gameStartConfirm/window/button_boost");
                game.Tap("boostStartConfirm/window/button_ok");
                game.WaitFor("TipsWindow/window/button_ok");
                Assert.Equal(7, UserDataManager.Instance.BasicInfo.NumberOfMagicJems);
                var user = KiiCorp.Cloud.Storage.ServerCode.Accounts.Find(System.IO.Path.GetFileNameWithoutExtension(System.IO.Directory.GetFiles(System.IO.Path.Combine(game.DataPath, "kii-server"))[0]));
                Assert.Equal("level_1_2", user.questLevel);
                Assert.True(user.questExpBoost);
                var scene = Priratix.Application.Instance.RootScene.TraverseSceneTree().OfType<GameScene>().Single();
                Assert.Equal(user.questCapture == null, scene.CaptureIndex < 0);
                game.Tap("TipsWindow/window/button_ok");
                game.WaitFor("GameHUD/bomb/button_bomb");
                QuestTests.SlideIntoTheCentre(game);
            }
        }
    
        [Fact]
        public void TheShopCreditsOnlyWhatTheStoreWasPaidForOnceAndRestoresTheBannerRemoval()
        {
            using (var game = Veteran())
            {
                game.Tap("HomeUI/button_shop");
                game.Tap("menu_shop/items/jem_5");
                game.WaitFor(DialogOk);
                Assert.Equal(MessageManager.Instance.Messages["dialogue_shop_cancel"].Texts[0].Tokens.ToPlainText(), TextOf("MessageDialog/window/body"));
                game.Tap(DialogOk);
                Assert.Equal(10, UserDataManager.Instance.BasicInfo.NumberOfMagicJems);

                GooglePlayBilling.BillingClient.AnswerNextPurchasePaid("order-jems");
                game.Tap("menu_shop/items/jem_5");
                game.Until(() => UserDataManager.Instance.BasicInfo.NumberOfMagicJems == 15, 10f, "the jems bought");
                game.Tap("menu_shop/items/jem_5");
                game.Tap(DialogOk);
                Assert.Equal(15, UserDataManager.Instance.BasicInfo.NumberOfMagicJems);

                GooglePlayBilling.BillingClient.AnswerNextPurchasePaid("order-banner");
                game.Tap("menu_shop/items/banner_off");
                game.Until(() => !UserDataManager.Instance.BasicInfo.BannerView, 10f, "the banner removal");
                game.Tap("menu_shop/items/banner_off");
                game.WaitFor(DialogOk);
                Assert.Equal(MessageManager.Instance.Messages["dialogue_shop_restore"].Texts[0].Tokens.ToPlainText(), TextOf("MessageDialog/window/body"));
                game.Tap(DialogOk);
                game.Until(() => !Object.FindObjectsOfType<Button>().Single(b => b.name == "banner_off").interactable, 10f, "the restored removal");
                Assert.True(UserDataManager.Instance.GetAlreadyOwnedPoff());
            }
        }
    
        [Fact]
        public void AGachaDrawSpendsJemsAddsTheUnitAndShowsItAndWithTooFewJemsTheShopIsOffered()
        {
            using (var game = Veteran())
            {
                var owned = UserDataManager.Instance.Units.Values.Sum(u => 1 + u.Awakeness);
                game.Tap("HomeUI/button_gacha");
                game.Tap("menu_gacha/x1");
                game.Tap("jemUseConfirm/window/button_ok");
                game.WaitFor("gacha/guide", 30f);
                Assert.Equal(5, UserDataManager.Instance.BasicInfo.NumberOfMagicJems);
                Assert.Equal(owned + 1, UserDataManager.Instance.Units.Values.Sum(u => 1 + u.Awakeness));
                EngineHost.Touch(new Vector2(320f, 500f), new Vector2(320f, 500f));
                game.Tap("menu_get_unit/button_next");
                game.Tap("menu_gacha/x1");
                game.Tap("jemUseConfirm/window/button_ok");
                game.WaitFor("gacha/guide", 30f);
                EngineHost.Touch(new Vector2(320f, 500f), new Vector2(320f, 500f));
                game.Tap("menu_get_unit/button_next");
                game.Tap("menu_gacha/x1");
                game.WaitFor(DialogNo);
                Assert.Equal(MessageManager.Instance.Messages["shop_jump"].Texts[0].Tokens.ToPlainText(), TextOf("MessageDialog/window/body"));
                Assert.Equal(0, UserDataManager.Instance.BasicInfo.NumberOfMagicJems);
            }
        }

        [Fact]
        public void TheEncyclopediaFiltersByClassAndCountsTheOwnedUnits()
        {
            using (var game = Veteran())
            {
                game.Tap("HomeUI/button_unit_information");
                game.WaitFor("UnitList/list/unit0");
                var catchable = PropertyManager.Instance.UnitPropertySheet.Records.Count(u => u == u.CaptureAs);
                Assert.Equal(UserDataManager.Instance.Units.Count * 100 / catchable, Object.FindObjectsOfType<NumericView>().Single(v => v.name == "menu_zukan").CurrentValue);
                Assert.Equal(UnitListViewer.GetSortedUnitList("sword").Count(), Object.FindObjectsOfType<UnitListNode>().Count());
                game.Tap("classFilter/mage");
                game.Until(() => Object.FindObjectsOfType<UnitListNode>().Select(n => n.unitSymbol).OrderBy(x => x).SequenceEqual(UnitListViewer.GetSortedUnitList("mage").Select(u => u.symbol).OrderBy(x => x)), 10f, "the mage list");
            }
        }
    }
}
