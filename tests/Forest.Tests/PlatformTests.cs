using System.Collections.Generic;
using System.Linq;
using NativeAndroid;
using Priratix;
using UnityEngine;
using Xunit;

namespace Forest.Tests
{
    /// <summary>The Android platform jobs: native dialog, tweet, and the niconico live plugin with VeldaNixManager.</summary>
    public class PlatformTests
    {
        static void Callback(string name, string json) { GameObject.Find("VeldaNix").SendMessage(name, json); }

        [Fact]
        public void PublishFromHomeGoesOnAirWithTheManagersProgramAndTheMenuOfASecondPublishStopsIt()
        {
            using (var game = new TestHost.PlayedGame())
            {
                StartTests.FirstRun(game);
                var manager = VeldaNixManager.instance;
                var sdk = VeldaNix.SharedInstance;
                game.Tap("nico_button");
                game.Until(() => manager.IsPublishing, 5f, "the broadcast");
                Assert.True(sdk.Publisher.IsPublishing);
                Assert.Equal(manager.ProgramTitle, sdk.Publisher.PublishProgram.Title);
                Assert.Equal(manager.ProgramTags, sdk.Publisher.PublishProgram.Tags);
                Assert.Equal(new Rect(0, Screen.height / 2f, Screen.width, (int)(Screen.height * 0.4f)), sdk.Publisher.CommentStageRect);
                Assert.False(sdk.IsViewVisible);
                game.Tap("nico_button");
                game.WaitFor("stop");
                game.Wait(1f);
                Assert.True(sdk.IsViewVisible);
                game.Tap("stop");
                game.Until(() => !manager.IsPublishing && !sdk.IsViewVisible, 5f, "the stop");
                game.Tap("HomeUI/button_stage_select");
                game.Tap("スキップ");
                game.Tap("次へ");
                game.WaitFor("chapterList/list/listButton");
            }
        }

        [Fact]
        public void CallbacksReachTheirEventsResumeAsksBeforeGoingOnAirAgainAndAudioFlowsOnlyOnAir()
        {
            TestHost.Run(Callbacks);
        }

        IEnumerable<IAction> Callbacks(Scene scene)
        {
            var sdk = VeldaNix.SharedInstance;
            var wrapper = UnityWrapper.getSharedInstance();
            yield return new CoroutineProcessor(VeldaNixManager.instance.Publish());
            var samples = wrapper.SamplesReceived;
            yield return null;
            Assert.Equal(samples + Mathf.RoundToInt(AudioSettings.outputSampleRate * Time.deltaTime), wrapper.SamplesReceived);

            VeldaNixPublisher.Comment comment = null;
            VeldaNixPublisher.Program.Statistics statistics = null;
            string reason = null;
            sdk.ReceivedCommentInPublishing += c => comment = c;
            sdk.UpdateProgramStatistics += s => statistics = s;
            sdk.FailedError += (domain, code, description, why) => reason = why;
            Callback("VeldaNixDidReceiveCommentInPublishing", "{\"number\":7,\"text\":\"8888\",\"position\":1,\"color\":\"#FF000080\",\"size\":2,\"vpos\":120,\"is_mine\":false}");
            Callback("VeldaNixDidUpdateProgramStatistics", "{\"watch_count\":12,\"comment_count\":3,\"timeshift_reservation_count\":1}");
            Callback("VeldaNixDidFailWithError", "{\"domain\":\"live\",\"code\":\"Disconnected\",\"description\":\"lost\"}");
            Assert.Equal(7, comment.Number);
            Assert.Equal("8888", comment.Text);
            Assert.Equal(VeldaNixPublisher.Comment.Position.Top, comment.CommentPosition);
            Assert.Equal(new Color32(255, 0, 0, 128), (Color32)comment.Color);
            Assert.Equal(12, statistics.WatchCount);
            Assert.Same(statistics, sdk.Publisher.PublishProgram.ProgramStatistics);
            Assert.Equal("Disconnected", reason);

            EngineHost.Pause(true);
            Assert.True(sdk.Publisher.IsPaused);
            EngineHost.Pause(false);
            yield return new Until(() => NativeAndroid.AlertDialog.Shown != null);
            Assert.Equal("配信を再開します。", NativeAndroid.AlertDialog.Shown.Message);
            Assert.True(sdk.Publisher.IsPaused);
            NativeAndroid.AlertDialog.Shown.Tap("OK");
            yield return new Until(() => !sdk.Publisher.IsPaused);

            sdk.Publisher.StopPublishing();
            samples = wrapper.SamplesReceived;
            yield return null;
            Assert.Equal(samples, wrapper.SamplesReceived);

            // with nobody listening to the SDK's events, going on air still feeds the game's audio, and stopping ends it
            UnityEngine.Object.Destroy(VeldaNixManager.instance.gameObject);
            yield return null;
            sdk.ShowPublishView("test", "", null);
            yield return new Until(() => sdk.Publisher != null);
            sdk.Publisher.StartPublishing();
            yield return new Until(() => sdk.Publisher.IsPublishing);
            samples = wrapper.SamplesReceived;
            yield return null;
            Assert.True(wrapper.SamplesReceived > samples);
            sdk.Publisher.StopPublishing();
            samples = wrapper.SamplesReceived;
            yield return null;
            Assert.Equal(samples, wrapper.SamplesReceived);
        }

        [Fact]
        public void TheTestSceneMenuPublishesFromItsPublishMenuAndStops()
        {
            using (var game = new TestHost.PlayedGame(testMenu: true))
            {
                game.Tap("Publish Menu >");
                game.Tap("Show PublishView");
                game.Until(() => VeldaNix.SharedInstance.Publisher != null && VeldaNix.SharedInstance.Publisher.IsPublishing, 5f, "the broadcast");
                game.Tap("Stop Publishing");
                game.Until(() => VeldaNix.SharedInstance.Publisher == null, 5f, "the stop");
                game.WaitFor("Show PublishView");
            }
        }

        [Fact]
        public void TheFeaturesAssetGoesToJsonAndBackWithItsServicesAndLimits()
        {
            TestHost.Reset();
            var features = (Dictionary<string, object>)VeldaNixMiniJSON.Json.Deserialize(((VeldaNixFeatures)Resources.Load("VeldaNixFeatures")).ToJSON());
            Assert.Equal((long)VeldaNixFeatures.Services.Nicolive, features["AvailableServices"]);
            Assert.Equal(true, features["ShouldInterruptOtherAudio"]);
            Assert.Equal(256L * 1024 * 1024, features["StorageFreeSpaceLimit"]);
        }

        [Fact]
        public void TheNativeDialogAnswersWithTheTappedButton()
        {
            TestHost.Reset();
            var asked = AndroidNativeDialog.ShowSimple("プリファラ", "配信を再開します。", "OK");
            Assert.False(asked.IsFinished);
            Assert.Equal(new[] { "OK" }, NativeAndroid.AlertDialog.Shown.ButtonCaptions);
            NativeAndroid.AlertDialog.Shown.Tap("OK");
            Assert.Equal(AndroidNativeDialog.ResultCode.Yes, asked.Result);

            var quit = AndroidNativeDialog.Show("プリファラ", "アプリを終了します。", "終了", "キャンセル");
            NativeAndroid.AlertDialog.Shown.Tap("キャンセル");
            Assert.Equal(AndroidNativeDialog.ResultCode.No, quit.Result);
            quit = AndroidNativeDialog.Show("プリファラ", "アプリを終了します。", "終了", "キャンセル");
            NativeAndroid.AlertDialog.Shown.Cancel();
            Assert.Equal(AndroidNativeDialog.ResultCode.Cancel, quit.Result);
        }

        [Fact]
        public void ATweetSharesTheTextAndAPngOfTheScreen()
        {
            TestHost.Run(Tweet);
        }

        IEnumerable<IAction> Tweet(Scene scene)
        {
            var intents = UnityPlayer.currentActivity.StartedIntents;
            var before = intents.Count;
            TwitterManager.instance.CaptureScreenShot();
            yield return new Until(() => TwitterManager.instance.IsFinishedCaptureScreen);
            TwitterManager.instance.PostWithAuthCheck("プリファラ #tweet");
            Assert.Equal(before + 1, intents.Count);
            var share = (Intent)intents.Last().Extras["android.intent.extra.INTENT"];
            Assert.Equal("android.intent.action.SEND", share.Action);
            Assert.Equal("プリファラ #tweet", share.Extras["android.intent.extra.TEXT"]);
            var png = System.IO.File.ReadAllBytes(((NativeAndroid.Uri)share.Extras["android.intent.extra.STREAM"]).Path);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        }
    }
}
