/*
 * Acts as the root MonoBehaviour that boots the program: Awake registers it as the static
 * instance, builds a platform-to-version lookup from the serialized list, creates the root
 * TaskManager and makes it the default, finds the IApplication component and queues a startup
 * coroutine. Each Update drives the root task manager; the first exception thrown from it is
 * logged and sets a flag that stops every later update. The startup coroutine asks the
 * IApplication for the root scene, and once that scene reports finished, Update clears it, marks
 * the application finished and quits. Scene add and remove notifications arrive through the
 * internal OnSceneAdded and OnSceneRemoved methods and are forwarded to the public events.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Priratix
{
    /// <summary>
    /// アプリケーションリソース
    /// </summary>
    public class Application : MonoBehaviour, IAction
    {
        /// <summary>
        /// プラットフォームバージョン対
        /// </summary>
        [System.Serializable]
        public class PlatformAndVersionPair
        {
            /// <summary>
            /// Pairs one runtime platform with the version string reported for it.
            /// </summary>
            public PlatformAndVersionPair(RuntimePlatform platform, string version)
            {
                this.platform = platform;
                this.version = version;
            }

            public RuntimePlatform Platform
            {
                get { return platform; }
                set { platform = value; }
            }

            public string Version
            {
                get { return version; }
                set { version = value; }
            }

            [SerializeField]
            private RuntimePlatform
                  platform = RuntimePlatform.WindowsEditor;
            [SerializeField]
            private string
                  version = "0.0.1b";
        }

        [SerializeField]
        private string projectName = string.Empty;

        /// <summary>
        /// アプリケーションのバージョン
        /// </summary>
        [SerializeField]
        private List<PlatformAndVersionPair>
                              versions;
        /// <summary>
        /// Built from versions in Awake and read by Version for the platform currently running.
        /// </summary>
        private Dictionary<RuntimePlatform, string>
                              versionsDict;
        /// <summary>
        /// Set by the catch blocks in Update; once true, every later Update returns at once, so the
        /// whole task tree stops after the first failure.
        /// </summary>
        [SerializeField, HideInInspector]
        private bool          error;
        private TaskManager   taskManager;
        private IApplication  application;
        private Scene         rootScene;
        private bool          isFinished;

        /// <summary>
        /// Assigned in Awake, so it is null until an Application has awoken, and a second
        /// Application overwrites it.
        /// </summary>
        private static Application s_instance;

        public event System.Action<Scene> SceneAdded;
        public event System.Action<Scene> SceneRemoved;

        static public Application Instance
        {
            get
            {
                return s_instance;
            }
        }

        [DebugEntity(Caption = "アプリケーション", Order = 110)]
        public IApplication ApplicationInterface
        {
            get { return application; }
        }

        [DebugEntity(Caption = "プロジェクト名", Order = 200, Separate = true)]
        public string ProjectName
        {
            get { return projectName; }
        }

        [DebugEntity(Caption = "バージョン番号", Order = 210)]
        public string Version
        {
            get
            {
                string value = "(unknown)";
                if (!versionsDict.TryGetValue(UnityEngine.Application.platform, out value))
                {
                    // TryGetValue leaves the out value null when the platform has no entry, so the
                    // fallback text is assigned again here.
                    value = "(unknown)";
                }
                return value;
            }
        }

        [DebugEntity(Caption = "タスクマネージャ", Order = 500, Separate = true)]
        public TaskManager RootTaskManager
        {
            get { return taskManager; }
        }

        public Scene RootScene
        {
            get { return rootScene; }
        }

        public bool IsFinished
        {
            get { return isFinished; }
        }

        /// <summary>
        /// トップの管理クラスを開始させる
        /// </summary>
        void Awake()
        {
            s_instance = this;
            isFinished = false;
            // ToDictionary throws if two entries in versions share a platform, and throws if the
            // list itself is null.
            versionsDict = versions.ToDictionary(v => v.Platform, v => v.Version);
            taskManager = new TaskManager("Root");
            // The default task manager is set before the startup CoroutineProcessor is
            // constructed.
            TaskManager.Default = taskManager;
            // Throws when no IApplication component is found, and in that case the startup
            // coroutine below is never created.
            application = FindApplicationInterface();
            new CoroutineProcessor(Startup(), "System Startup", true);
        }

        /// <summary>
        /// MonoBehaviour.Update
        /// </summary>
        private void Update()
        {
            // Nothing runs until Awake has set both the interface and the task manager.
            if (application == null || taskManager == null)
            {
                return;
            }

            if (error)
            {
                return;
            }

            try
            {
                // Both catch branches below do the same thing; WritexExceptionLog decides how far
                // to unwrap each kind of exception.
                taskManager.Update();
            }
            catch (TaskException ex)
            {
                WritexExceptionLog(ex);
                error = true;
            }
            catch (System.Exception ex)
            {
                WritexExceptionLog(ex);
                error = true;
            }

            // rootScene stays null until Startup has run, so the quit check only takes effect once
            // a root scene exists and reports finished.
            if (rootScene != null && rootScene.IsFinished)
            {
                rootScene = null;
                isFinished = true;
                UnityEngine.Application.Quit();
            }
        }

        /// <summary>
        /// Unwraps recursively: a TaskException fans out to each of its sub-exceptions, a
        /// SceneException is replaced by its inner exception, and anything else is logged. A
        /// TaskException holding a SceneException that wraps a NullReferenceException, plus one
        /// other exception, gives two log entries: the NullReferenceException and the other one.
        /// </summary>
        private void WritexExceptionLog(System.Exception ex)
        {
            if (ex is TaskException)
            {
                TaskException e = (TaskException)ex;
                foreach (TaskExceptionInformation info in e.SubExceptions)
                {
                    WritexExceptionLog(info.Exception);
                }
            }
            else if (ex is SceneException)
            {
                WritexExceptionLog(ex.InnerException);
            }
            else
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// IApplication インタフェースを見つける
        /// </summary>
        private IApplication FindApplicationInterface()
        {
            // GetComponent by type looks only on this GameObject, so the IApplication
            // implementation must sit on the same object as this component.
            IApplication application = (IApplication)GetComponent(typeof(IApplication));

            if (application == null)
            {
                throw new System.InvalidOperationException(
                    "IApplication インタフェースを持つコンポーネントが見つかりません."
                );
            }

            return application;
        }

        /// <summary>
        /// 起動プロセス
        /// </summary>
        private IEnumerable<IAction> Startup()
        {
            // Yielding first hands control back before CreateRootScene runs, so the root scene is
            // created on a later step of the coroutine rather than inside Awake.
            yield return null;
            rootScene = application.CreateRootScene();
        }

        internal void OnSceneAdded(Scene scene)
        {
            // On addition the tree-change hook runs before subscribers are told; on removal the
            // order is reversed.
            OnSceneTreeChanged();

            if (SceneAdded != null)
            {
                SceneAdded(scene);
            }
        }

        internal void OnSceneRemoved(Scene scene)
        {
            if (SceneRemoved != null)
            {
                SceneRemoved(scene);
            }

            OnSceneTreeChanged();
        }

        private void OnSceneTreeChanged()
        {
        }
    }
}
