using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Priratix;
using UnityEngine;
using Xunit;

namespace Forest.Tests
{
    /// <summary>A component for the test view.</summary>
    public class ViewMarker : MonoBehaviour
    {
        public string label;
        public Transform target;
        public List<int> numbers;
        public Color tint;
        public TextAsset note;
        public string seenInAwake;

        void Awake() { seenInAwake = label + "/" + target.name; }
    }

    public class AssetDeliveryTests : IDisposable
    {
        readonly string bundles = Path.Combine(Path.GetTempPath(), "forest-tests", Guid.NewGuid().ToString("N"));
        readonly Forest.AssetServer.AssetServer server;

        public AssetDeliveryTests()
        {
            TestHost.Reset();
            Write("ui/menu/readme.txt", "森のメニュー");
            Write("ui/menu/menu_home.prefab", @"{ ""name"": ""menu_home"",
                ""components"": [ { ""type"": ""Forest.Tests.ViewMarker"", ""fields"": {
                    ""label"": ""home"", ""target"": ""window/button"", ""numbers"": [1, 2], ""tint"": ""#FF000080"", ""note"": ""readme"" } } ],
                ""children"": [ { ""name"": ""window"", ""active"": false, ""children"": [ { ""name"": ""button"" } ] } ] }");
            Write("ui/menu/icon.png", "");
            Write("gz/shaders/shader.txt", "shader");
            Write("dependencies.json", @"{ ""ui/menu"": [ ""gz/shaders"" ] }");
            server = TestHost.StartAssetServer(bundles);
        }

        public void Dispose() { server.Dispose(); }

        void Write(string path, string text)
        {
            var full = Path.Combine(bundles, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
        }

        static T Run<T>(IAction<T> action)
        {
            for (int i = 0; i < 1000 && !action.IsFinished; ++i) {
                TaskManager.Default.Update();
                Thread.Sleep(5);
            }
            Assert.True(action.IsFinished);
            return action.Result;
        }

        bool Initialize(string baseUri)
        {
            return Run(AssetBundleManager.Initialize(new AssetBundleSettings(baseUri, 3, null)));
        }

        [Fact]
        public void BundleLoadsTextAndViewWithItsFieldsAndItsDependency()
        {
            Assert.True(Initialize(server.BaseUri));
            Assert.Equal(HttpResult.Success, Run(AssetBundleManager.LoadAssetBundle("ui/menu")));
            Assert.Equal("森のメニュー", Run(AssetBundleManager.LoadAsset<TextAsset>("ui/menu", "readme")).text);
            Assert.Equal("shader", Run(AssetBundleManager.LoadAsset<TextAsset>("gz/shaders", "shader")).text);

            var view = Run(AssetBundleManager.LoadAsset<GameObject>("ui/menu", "menu_home"));
            var live = UnityEngine.Object.Instantiate(view);
            var marker = live.GetComponent<ViewMarker>();
            Assert.Equal("home/button", marker.seenInAwake);
            Assert.Same(live.transform.Find("window/button"), marker.target);
            Assert.Equal(new[] { 1, 2 }, marker.numbers);
            Assert.Equal(new Color(1f, 0f, 0f, 128f / 255f), marker.tint);
            Assert.Equal("森のメニュー", marker.note.text);
            Assert.False(live.transform.Find("window").gameObject.activeSelf);
            Assert.Empty(view.GetComponent<ViewMarker>().seenInAwake);
            Assert.NotNull(Run(AssetBundleManager.LoadAsset<Material>("ui/menu", "icon")));
        }

        [Fact]
        public void SecondLoadAfterARestartComesFromTheDiskCache()
        {
            Assert.True(Initialize(server.BaseUri));
            Run(AssetBundleManager.LoadAssetBundle("gz/shaders"));
            TestHost.RestartAssetManager();
            Assert.True(Initialize(server.BaseUri));
            Assert.Equal(HttpResult.Success, Run(AssetBundleManager.LoadAssetBundle("gz/shaders")));
            Assert.Equal("shader", Run(AssetBundleManager.LoadAsset<TextAsset>("gz/shaders", "shader")).text);
            Assert.Equal(1, server.Served.Count(s => s == "gz/shaders.unity3d"));
        }

        [Fact]
        public void DeadServerMakesInitializeFail()
        {
            Assert.False(Initialize("http://127.0.0.1:" + TestHost.FreePort() + "/"));
            TestHost.RestartAssetManager();
            Assert.False(Initialize(server.BaseUri + "missing/"));
        }
    }
}
