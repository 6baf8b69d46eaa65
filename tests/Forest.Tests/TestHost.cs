using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using KiiCorp.Cloud.Unity;
using Priratix;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Forest.Tests
{
    /// <summary>A fresh engine with its own data folder, and the scene objects as the player sets them up.</summary>
    public static class TestHost
    {
        public static void Reset()
        {
            EngineHost.Reset();
            EngineHost.DataPath = Path.Combine(Path.GetTempPath(), "forest-tests", Guid.NewGuid().ToString("N"));
            TaskManager.Default = new TaskManager("Test");
            ClientTime.SourceTime = null;
            RestartAssetManager();
        }

        /// <summary>As after a restart of the program: the asset manager's static state is gone, the disk cache stays.</summary>
        public static void RestartAssetManager()
        {
            var fields = typeof(AssetBundleManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic);
            Array.Find(fields, f => f.Name == "s_manifest").SetValue(null, null);
            Array.Find(fields, f => f.Name == "s_uriLookupTable").SetValue(null, null);
        }

        public static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            var port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Creates Priratix.Application with the IApplication component T, like the scene's loading does.</summary>
        public static T StartApplication<T>() where T : Component
        {
            Reset();
            var go = new GameObject("Application");
            go.SetActive(false);
            var app = go.AddComponent<T>();
            go.AddComponent<Priratix.Application>();
            go.SetActive(true);
            return app;
        }

        /// <summary>The game's own bundle folder.</summary>
        public static string Bundles
        {
            get
            {
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); ; dir = dir.Parent)
                {
                    var folder = Path.Combine(dir.FullName, "001_Assets", "src", "Assets", "AssetBundles");
                    if (Directory.Exists(folder)) { return folder; }
                }
            }
        }

        public static Forest.AssetServer.AssetServer StartAssetServer(string root)
        {
            var server = new Forest.AssetServer.AssetServer(root, FreePort());
            server.Start();
            return server;
        }

        /// <summary>
        /// Runs body as the root scene of a fresh player: the scene objects (GlobalView, Kii, PushManager),
        /// Application, and the asset manager initialised against the asset server on the shipped bundles.
        /// </summary>
        public static void Run(Func<Scene, IEnumerable<IAction>> body, int maxFrames = 5000)
        {
            using (var server = StartAssetServer(Bundles))
            {
                RunWith(server.BaseUri, body, maxFrames);
            }
        }

        static void RunWith(string baseUri, Func<Scene, IEnumerable<IAction>> body, int maxFrames)
        {
            Reset();
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("GlobalView"));
            new GameObject("Kii", typeof(KiiInitializeBehaviour));
            new GameObject("PushManager", typeof(KiiPushPlugin), typeof(PushManager));
            UserDataManager.Instance.Initialize();
            ScriptedApplication.Error = null;
            ScriptedApplication.Body = scene => Initialized(scene, baseUri, body);
            var go = new GameObject("Application");
            go.SetActive(false);
            go.AddComponent<ScriptedApplication>();
            go.AddComponent<Priratix.Application>();
            go.SetActive(true);
            var finished = EngineHost.RunUntil(() => { Thread.Sleep(1); return EngineHost.QuitRequested || ScriptedApplication.Error != null; }, maxFrames);
            if (ScriptedApplication.Error != null) { throw new Exception("scene failed", ScriptedApplication.Error); }
            Assert.True(finished, "the scene did not finish");
        }

        static IEnumerable<IAction> Initialized(Scene scene, string baseUri, Func<Scene, IEnumerable<IAction>> body)
        {
            var init = AssetBundleManager.Initialize(new AssetBundleSettings(baseUri, 1, null));
            yield return init;
            Assert.True(init.Result);
            foreach (var action in body(scene)) { yield return action; }
        }

        /// <summary>Loads the property sheets and every message sheet, as MainScene does.</summary>
        public static IEnumerable<IAction> LoadData(Scene scene)
        {
            yield return MessageManager.Instance.Initialize(scene);
            yield return PropertyManager.Instance.Initialize(scene);
            yield return scene.LoadAssetBundles("message/units", "message/levels", "message/dialog", "message/scenario", "message/regulations", "message/tweet", "se", "bgm");
            yield return MessageManager.Instance.AddMessages<MessageAttributeSet>("message/units", "units_message");
            yield return MessageManager.Instance.AddMessages<MessageAttributeSet>("message/levels", "levels_message");
            yield return MessageManager.Instance.AddMessages<MessageAttributeSet>("message/dialog", "dialogs");
            yield return MessageManager.Instance.AddMessages<MessageAttributeSet>("message/dialog", "tutorials_message");
            yield return MessageManager.Instance.AddMessages<ScenarioMessageAttributeSet>("message/scenario", "scenario");
            yield return MessageManager.Instance.AddMessages<MessageAttributeSet>("message/regulations", "regulations");
            yield return MessageManager.Instance.AddMessages<MessageAttributeSet>("message/tweet", "tweet");
        }

        /// <summary>Loads the data, logs in (a new user) and starts the session, as TitleScene does.</summary>
        public static IEnumerable<IAction> SignIn(Scene scene)
        {
            foreach (var step in LoadData(scene)) { yield return step; }
            var login = new LoginCommand();
            yield return login;
            Assert.Equal(NetworkResult.Success, login.ResultCode);
            var command = NetworkCommandHelper.ExecuteCommand(() => login.CreatesNewUser ? (ExecuteServerCodeCommand)new CreateCommand() : new StartGameCommand());
            yield return command;
            Assert.True(command.IsFinished);
            Assert.Equal(NetworkResult.Success, command.Result.ResultCode);
            ExecuteServerCodeCommand.SessionID = command.Result is CreateCommand ? ((CreateCommand)command.Result).AssignedSessionID : ((StartGameCommand)command.Result).AssignedSessionID;
        }

        /// <summary>
        /// The game as the Player starts it (the scene's objects, Priratix.Application, RootScene), its asset setting
        /// pointed at an asset server on the shipped bundles, driven through the screen as the Player's commands do.
        /// </summary>
        public sealed class PlayedGame : IDisposable
        {
            readonly Forest.AssetServer.AssetServer server;

            public PlayedGame(string dataPath = null, bool testMenu = false)
            {
                server = StartAssetServer(Bundles);
                File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "AssetBundleBaseURI.txt"), server.BaseUri);
                Reset();
                EngineHost.DataPath = DataPath = dataPath ?? EngineHost.DataPath;
                Forest.Player.Program.Start(testMenu);
            }

            public string DataPath { get; private set; }

            /// <summary>Runs frames until the condition holds (at most the given game seconds).</summary>
            public void Until(Func<bool> condition, float seconds = 300f, string what = "the condition")
            {
                var ok = EngineHost.RunUntil(() => { Thread.Sleep(1); return condition(); }, (int)(seconds * 30));
                Assert.True(ok, what + " did not come");
            }

            public void WaitFor(string target, float seconds = 300f)
            {
                Until(() => Forest.Player.ScreenText.Shows(target), seconds, target);
            }

            public void Wait(float seconds)
            {
                EngineHost.RunUntil(() => { Thread.Sleep(1); return false; }, (int)(seconds * 30));
            }

            /// <summary>Taps the target once it has been on the screen for half a second, again until it takes, as a player would.</summary>
            public void Tap(string target, float seconds = 300f)
            {
                WaitFor(target, seconds);
                Wait(0.5f);
                Until(() => Forest.Player.ScreenText.Tap(target), 60f, "a tap on " + target);
            }

            /// <summary>Changes what the server stand-in keeps of the user; the game sees it with its next command.</summary>
            public void EditUser(Action<KiiCorp.Cloud.Storage.ServerCode.UserRecord> edit)
            {
                foreach (var file in Directory.GetFiles(Path.Combine(DataPath, "kii-server"), "*.json"))
                {
                    var user = KiiCorp.Cloud.Storage.ServerCode.Accounts.Find(Path.GetFileNameWithoutExtension(file));
                    edit(user);
                    File.WriteAllText(file, System.Text.Json.JsonSerializer.Serialize(user));
                }
            }

            public void Dispose()
            {
                server.Dispose();
            }
        }

        /// <summary>Signs in and sets up what MainScene has before its scenes run: bundles, the HUD, the back button, the dialog's sounds.</summary>
        public static IEnumerable<IAction> AsMainScene(Scene scene)
        {
            foreach (var step in SignIn(scene)) { yield return step; }
            yield return scene.LoadAssetBundles("ui/menu", "ui/veldanix", "units", "ui/font");
            foreach (var view in new[] { "menu_base:common_hud", "menu_back:backButton" })
            {
                var load = scene.LoadAsset<GameObject>("ui/menu", view.Split(':')[0]);
                yield return load;
                scene.InstantiateGameObject(load.Result, GlobalView.Instance.UIRoot, view.Split(':')[1]);
            }
            yield return BackButton.Instance.SetUp();
            yield return MessageDialog.Instance.Setup();
        }

        /// <summary>Taps the target once it has been on the screen for half a second, as a player would.</summary>
        public static IEnumerable<IAction> TapWhenShown(string target)
        {
            yield return new Until(() => Forest.Player.ScreenText.Shows(target));
            yield return new Priratix.Timer(0.5f);
            yield return new Until(() => Forest.Player.ScreenText.Tap(target));
        }

        class ScriptedApplication : MonoBehaviour, IApplication
        {
            public static Func<Scene, IEnumerable<IAction>> Body;
            public static Exception Error;

            public Scene CreateRootScene() { return new ScriptedScene(); }

            class ScriptedScene : SceneBase
            {
                public override string Name { get { return "Test"; } }

                protected override IEnumerable<IAction> Main()
                {
                    var e = Body(this).GetEnumerator();
                    while (true)
                    {
                        IAction current;
                        try
                        {
                            if (!e.MoveNext()) { yield break; }
                            current = e.Current;
                        }
                        catch (Exception ex)
                        {
                            Error = ex;
                            yield break;
                        }
                        yield return current;
                    }
                }
            }
        }
    }
}
