using System;
using System.Collections.Generic;
using System.Linq;
using JsonOrg;
using KiiCorp.Cloud.Storage;
using Priratix;
using UnityEngine;
using Xunit;

namespace Forest.Tests
{
    public class NetworkTests
    {
        static T Done<T>(IAction<T> action) { Assert.True(action.IsFinished); return action.Result; }

        /// <summary>Signs a receipt as the store does when a purchase is paid (the test's own call).</summary>
        static string Receipt(string orderId, string productId) { return new JsonObject().Put("orderId", orderId).Put("productId", productId).ToString(); }

        [Fact]
        public void NewUserGetsASessionAndLaterRunsLogInWithTheKeptToken()
        {
            TestHost.Run(Accounts);
        }

        IEnumerable<IAction> Accounts(Scene scene)
        {
            foreach (var step in TestHost.SignIn(scene)) { yield return step; }
            var token = PlayerPrefs.GetString("accessToken");
            Assert.Equal(KiiUser.AccessToken, token);
            Assert.False(string.IsNullOrEmpty(ExecuteServerCodeCommand.SessionID));
            Assert.True(UserDataManager.Instance.Units.ContainsKey("hime"));
            yield return null;
            Assert.Single(ServerCode.Accounts.Find(KiiUser.CurrentUser.ID).pushTokens);

            var again = new LoginCommand();
            yield return again;
            Assert.False(again.CreatesNewUser);
            Assert.Equal(token, KiiUser.AccessToken);
            var start = NetworkCommandHelper.ExecuteCommand(() => new StartGameCommand());
            yield return start;
            Assert.Equal(NetworkResult.Success, start.Result.ResultCode);

            PlayerPrefs.SetString("accessToken", "unknown");
            var stranger = new LoginCommand();
            yield return stranger;
            Assert.Equal(NetworkResult.UserNotFound, stranger.ResultCode);
        }

        [Fact]
        public void GachaQuestAndPurchaseChangeTheUserDataByTheSheets()
        {
            TestHost.Run(Economy);
        }

        IEnumerable<IAction> Economy(Scene scene)
        {
            foreach (var step in TestHost.SignIn(scene)) { yield return step; }
            var user = UserDataManager.Instance;
            var sheets = PropertyManager.Instance;
            var free = NetworkCommandHelper.ExecuteCommand(() => new GachaCommand(sheets.GachaPropertySheet.Records["first"]));
            yield return free;
            Assert.Equal(7, free.Result.UnitSymbols.Distinct().Count());
            Assert.Equal(15, user.Units.Count);
            Assert.True(user.BasicInfo.FreeGachaIsDone);
            Assert.Equal("hime", user.Parties[0].Members[0]);

            var item = sheets.ShopItemPropertySheet.Records["jem_50"];
            var receipt = Receipt("order-1", item.ProductID);
            for (int i = 0; i < 2; ++i) {
                var buy = NetworkCommandHelper.ExecuteCommand(() => new BuyItemCommand(item, receipt, ServerCode.Sign(receipt)));
                yield return buy;
                Assert.Equal(NetworkResult.Success, buy.Result.ResultCode);
            }
            Assert.Equal(60, user.BasicInfo.NumberOfMagicJems);
            var forged = NetworkCommandHelper.ExecuteCommand(() => new BuyItemCommand(item, Receipt("order-2", item.ProductID), "forged"), false, NetworkResult.Verification);
            yield return forged;
            Assert.Equal(NetworkResult.Verification, forged.Result.ResultCode);

            var draw = NetworkCommandHelper.ExecuteCommand(() => new GachaCommand(sheets.GachaPropertySheet.Records["x11"]));
            yield return draw;
            Assert.Equal(10, user.BasicInfo.NumberOfMagicJems);
            Assert.Equal(11, draw.Result.UnitSymbols.Count());
            Assert.All(draw.Result.UnitSymbols, s => Assert.True(user.Units.ContainsKey(s)));

            var quest = sheets.QuestPropertySheet.Records["level_1_1"];
            var party = user.Parties[0].Members.Select(m => sheets.UnitPropertySheet.Records[m].shortName).ToList();
            var begin = NetworkCommandHelper.ExecuteCommand(() => new BeginQuestCommand(party, quest, Difficulty.Normal, false, false));
            yield return begin;
            Assert.Equal(NetworkResult.Success, begin.Result.ResultCode);
            Assert.Equal(50 - quest.Cost(Difficulty.Normal), user.BasicInfo.CurrentAP);
            var exp = user.Units[user.Parties[0].Members[1]].Exp;
            var end = NetworkCommandHelper.ExecuteCommand(() => new EndQuestCommand(quest, Difficulty.Normal, GameResult.Win, 7, party.Take(1)));
            yield return end;
            var clear = user.StageClearInfos["level_1_1"].GetLevelClearInfo(Difficulty.Normal);
            Assert.Equal(1, clear.ClearCount);
            Assert.Equal(7, clear.StarMask);
            Assert.Equal(exp + quest.exp[0], user.Units[user.Parties[0].Members[1]].Exp);
            Assert.Equal(0, user.Units["hime"].Exp);
            Assert.Equal(15, user.BasicInfo.NumberOfMagicJems);
        }

        [Fact]
        public void AccountMovesByItsIdAndErrorsAreRetriedUnlessIgnored()
        {
            TestHost.Run(MoveAndRetry);
        }

        IEnumerable<IAction> MoveAndRetry(Scene scene)
        {
            foreach (var step in TestHost.SignIn(scene)) { yield return step; }
            var move = NetworkCommandHelper.ExecuteCommand(() => new MoveCommand());
            yield return move;
            var restore = NetworkCommandHelper.ExecuteCommand(() => new RestoreCommand(move.Result.MovingID));
            yield return restore;
            Assert.Equal(PlayerPrefs.GetString("accessToken"), restore.Result.AccessToken);
            var wrong = NetworkCommandHelper.ExecuteCommand(() => new RestoreCommand("0"), false, NetworkResult.InvalidMovingID);
            yield return wrong;
            Assert.Equal(NetworkResult.InvalidMovingID, wrong.Result.ResultCode);

            int calls = 0;
            var ignored = NetworkCommandHelper.ExecuteCommand(() => { ++calls; return new GetItemCommand(); }, true, NetworkResult.PostIsEmpty);
            yield return ignored;
            Assert.Equal(1, calls);

            calls = 0;
            var retried = NetworkCommandHelper.ExecuteCommand(() => { ++calls; return new GetItemCommand(); }, true);
            var buttons = MessageDialog.Instance.transform.Find("window/buttons");
            yield return new Until(() => MessageDialog.Instance.gameObject.activeSelf);
            buttons.Find("button0").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            yield return new Until(() => calls == 2 && MessageDialog.Instance.gameObject.activeSelf);
            buttons.Find("button1").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            yield return retried;
            Assert.Equal(NetworkResult.PostIsEmpty, retried.Result.ResultCode);
        }

        [Fact]
        public void ApComesBackOneEveryFiveMinutesUpToTheMax()
        {
            TestHost.Run(Ap);
        }

        IEnumerable<IAction> Ap(Scene scene)
        {
            yield return PropertyManager.Instance.Initialize(scene);
            var info = UserDataManager.Instance.BasicInfo;
            var now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            var data = new SerializedSaveData { eventFlags = new int[2], apAtLastUpdate = 10, apLastUpdateTime = now - 3 * 300 * 1000 - 150 * 1000, lastLoginTime = now, loginSeriesBeginTime = now };
            info.Deserialize(data);
            Assert.Equal(13, info.CurrentAP);
            Assert.InRange(info.ApTimer, 148, 151);
            data.apLastUpdateTime = now - 100L * 300 * 1000;
            info.Deserialize(data);
            Assert.Equal(UserBasicInfo.DefaultMaxAp, info.CurrentAP);
            Assert.Equal(0, info.ApTimer);
        }

        [Fact]
        public void OldSavesMigrateToTheCurrentForm()
        {
            TestHost.Reset();
            var members = "[\"hime\",\"a\",\"b\",\"c\",\"d\",\"e\",\"f\",\"g\"]";
            var v1 = "{\"basic\":{\"numOfMagicJems\":3,\"maxAp\":50,\"currentAp\":20,\"currentPartyID\":2,\"inverseBombPosition\":true},"
                + "\"stageClearInfos\":{},\"units\":{\"a\":{\"symbol\":\"a\",\"exp\":5,\"awakeness\":1,\"isLocked\":false}},\"parties\":[{\"members\":" + members + "}]}";
            var v3 = "{\"version\":3,\"basic\":{\"chapterScrollPos\":0.5,\"eventFlags\":[0,0]},\"stageClearInfos\":{},\"units\":{},\"parties\":[{\"members\":" + members + "}]}";
            var v4 = "{\"version\":4,\"chapterScrollPos\":0.25,\"parties\":[{\"members\":" + members + "}]}";
            Assert.Equal("hime", SaveDataManager.Migrate(v1).parties[0].members[0]);
            Assert.Equal(0.5f, SaveDataManager.Migrate(v3).chapterScrollPos);
            Assert.Equal(0.25f, SaveDataManager.Migrate(v4).chapterScrollPos);

            PlayerPrefs.SetString(SaveDataManager.SaveDataKey, v4);
            SaveDataManager.Instance.Load();
            Assert.Equal(0.25f, UserDataManager.Instance.BasicInfo.ChapterScrollPos);
            UserDataManager.Instance.BasicInfo.Mute = true;
            SaveDataManager.Instance.Save();
            var saved = SaveDataManager.Migrate(PlayerPrefs.GetString(SaveDataManager.SaveDataKey));
            Assert.Equal(5, saved.version);
            Assert.True(saved.mute);
            Assert.Equal(members.Replace("\"", "").Trim('[', ']').Split(','), saved.parties[0].members);
        }
    }
}
