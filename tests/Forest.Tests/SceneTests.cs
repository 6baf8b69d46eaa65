using System.Collections.Generic;
using System.Linq;
using Priratix;
using UnityEngine;
using Xunit;

namespace Forest.Tests
{
    public class SceneTests
    {
        static readonly List<string> log = new List<string>();
        static GameObject parentObject;
        static GameObject childObject;

        class ChildScene : Scene
        {
            public override string Name { get { return "Child"; } }

            protected override IEnumerable<IAction> Main()
            {
                childObject = CreateGameObject(null, "child object");
                log.Add("child " + Parent.Name);
                yield return new Timer(0.1f);
                log.Add("child end");
            }
        }

        class ParentScene : Scene
        {
            public override string Name { get { return "Parent"; } }

            protected override IEnumerable<IAction> Main()
            {
                parentObject = CreateGameObject(null, "parent object");
                log.Add("parent");
                yield return new ChildScene();
                yield return null;
                log.Add("parent resumes, child object alive: " + (childObject != null));
            }
        }

        class FailingScene : Scene
        {
            public override string Name { get { return "Failing"; } }

            protected override IEnumerable<IAction> Main()
            {
                yield return null;
                throw new System.InvalidOperationException("boom");
            }
        }

        class TestApplication : MonoBehaviour, IApplication
        {
            public Scene CreateRootScene() { return new ParentScene(); }
        }

        [Fact]
        public void ChildSceneRunsInsideItsParentAndItsObjectsAreDestroyedWithIt()
        {
            log.Clear();
            TestHost.StartApplication<TestApplication>();
            Assert.True(EngineHost.RunUntil(() => log.Contains("child Parent"), 10));
            Assert.Equal(new[] { "parent", "child Parent" }, log);
            Assert.Equal(1, Priratix.Application.Instance.RootScene.NumberOfChildren);
            Assert.True(EngineHost.RunUntil(() => log.Contains("child end"), 100));
            Assert.True(EngineHost.RunUntil(() => EngineHost.QuitRequested, 10));
            Assert.Equal("parent resumes, child object alive: False", log[3]);
            Assert.True(parentObject == null);
        }

        [Fact]
        public void AnExceptionInASceneSurfacesAsASceneException()
        {
            TestHost.StartApplication<TestApplication>();
            new FailingScene();
            var ex = Assert.Throws<TaskException>(() => { for (int i = 0; i < 3; ++i) { TaskManager.Default.Update(); } });
            var failure = Assert.IsType<SceneException>(ex.SubExceptions.Single(e => e.Exception is SceneException).Exception);
            Assert.Equal("boom", failure.InnerException.Message);
        }
    }
}
