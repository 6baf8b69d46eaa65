/*
 * Base for a scene: a node in a tree of scenes whose subclass supplies the Main iterator, run by a
 * private coroutine processor that the scene updates itself. The constructor makes the new scene a
 * child of whichever scene is currently updating and registers it as a task with the current
 * processor. During Update the scene sits on a static stack, so scenes created from its coroutine
 * become its children. When Main completes, the scene runs its finish hooks, destroys the
 * GameObjects it created, unloads the bundles it loaded, and detaches from its parent.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundleList = System.Collections.Generic.IEnumerable<UnityEngine.AssetBundle>;

namespace Priratix
{
    /// <summary>
    /// 各シーンの基底クラス.
    /// </summary>
    public abstract class Scene : IAction, ICancelableAction, ITask {
        /// <summary>
        /// Timeout passed by the asset bundle load methods when none is given.
        /// </summary>
        public const float DefaultTimeout = 60f;

        /// <summary>
        /// 終了時に呼ばれるイベント.
        /// </summary>
        public Action Finished;
        
        /// <summary>親となるシーン.</summary>
        private Scene parent;

        /// <summary>メインコルーチン.</summary>
        private CoroutineProcessor mainCoroutine;

        /// <summary>メインコルーチンで発生した例外.</summary>
        private Exception exception;

        /// <summary>子シーンの一覧.</summary>
        private LinkedList<Scene> children = new LinkedList<Scene>();

        /// <summary>自ら生成した GameObject　の一覧.</summary>
        private LinkedList<GameObject> gameObjects = new LinkedList<GameObject>();

        /// <summary>自ら読み込んでいるアセットバンドルの一覧.</summary>
        private LinkedList<string> assetBundles = new LinkedList<string>();
        
        /// <summary>
        /// シーン名を取得する.
        /// </summary>
        [DebugEntity(Caption = "シーン名", Order = -1000)]
        public abstract string Name { get; }

        /// <summary>
        /// シーンのアルゴリズム .
        /// </summary>
        protected abstract IEnumerable<IAction> Main();

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        protected Scene() {
            // Current is the scene whose Update is on the stack, so a scene built inside another
            // scene's coroutine becomes its child; one built outside any scene update has no
            // parent.
            parent = Current;
            if (parent != null) {
                parent.OnAppendChild(this);
            }
            // Name is read here, before the subclass constructor body runs, so it must not depend
            // on state assigned there. With appendTask false the processor stays off the task
            // lists, and Scene.Update drives it inside this scene's stack frame.
            mainCoroutine = new CoroutineProcessor(Main(), name: Name + " entry point", appendTask: false);
            CoroutineProcessor.AppendTaskToCurrent(this);
            Application.Instance.OnSceneAdded(this);
        }

        /// <summary>コールスタック.</summary>
        private static Stack<Scene> stack = new Stack<Scene>();

        /// <summary>コールスタックを返す.</summary>
        public static IEnumerable<Scene> CallStack { get { return stack; } }

        /// <summary>現在のシーンを返す.</summary>
        public static Scene Current { get { return stack.Count > 0 ? stack.Peek() : null; } }

        /// <summary>
        /// シーンが終了したかどうかを取得する.
        /// </summary>
        [DebugEntity(Caption = "終了したかどうか", Order = -990)]
        public bool IsFinished {
            get { 
                // A scene whose coroutine threw never reports finished, because the check after
                // the coroutine update requires exception to be null before cleanup runs.
                if (exception != null) {
                    return false;
                }
                // mainCoroutine is nulled only at the end of Update's cleanup, so finished means
                // the hooks have run and owned objects are released.
                return mainCoroutine == null;
            }
        }

        /// <summary>
        /// 親となるシーンを取得する.
        /// </summary>
        public Scene Parent { get { return parent; } }

        /// <summary>
        /// 子シーンの一覧を取得する.
        /// </summary>
        public IEnumerable<Scene> Children { get { return children; } }

        /// <summary>
        /// 子シーンの数を取得する.
        /// </summary>
        public int NumberOfChildren { get { return children.Count; } }

        /// <summary>
        /// 自身とそのすべての子孫シーンを返す.
        /// </summary>
        public IEnumerable<Scene> TraverseSceneTree() {
            // Depth-first pre-order: the scene itself, then each child subtree in the order the
            // children were added.
            yield return this;
            foreach (var child in children) {
                foreach (var descendant in child.TraverseSceneTree()) {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// 新しい GameObject を生成し、このシーンの所有物とする.
        /// </summary>
        /// <param name="parent">親.</param>
        /// <param name="name">生成する GameObject の名前.</param>
        /// <param name="components">追加するコンポーネント.</param>
        public virtual GameObject CreateGameObject(GameObject parent, string name, params Type[] components) {
            GameObject go = null;
            if (IsFinished) {
                throw new InvalidOperationException("シーンは既に終了しています.");
            }
            // Unity's GameObject(name, params Type[]) adds the given components; passing no types
            // gives an empty array, and only an explicit null takes the name-only constructor.
            if (components != null) {
                go = new GameObject(name, components);
            } else {
                go = new GameObject(name);
            }
            // worldPositionStays false keeps the local transform values; a null parent places the
            // object at the hierarchy root.
            go.transform.SetParent(parent != null ? parent.transform : null, false);
            // Moves the new object to first among its siblings, so later creations appear above
            // earlier ones in the hierarchy.
            go.transform.SetAsFirstSibling();
            gameObjects.AddLast(go);
            return go;
        }

        /// <summary>
        /// 指定したテンプレートから GameObject を生成し、このシーンの所有物とする.
        /// </summary>
        /// <param name="source">ソース.</param>
        /// <param name="parent">親.</param>
        /// <param name="name">生成する GameObject の名前.</param>
        public virtual GameObject InstantiateGameObject(GameObject source, GameObject parent = null, string name = null) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }
            if (IsFinished) {
                throw new InvalidOperationException("シーンは既に終了しています.");
            }
            var go = GameObject.Instantiate(source);
            // Unity names an instantiated copy with a "(Clone)" suffix, so the source name is used
            // instead when no name is given.
            go.name = name ?? source.name;
            go.transform.SetParent(parent != null ? parent.transform : null, false);
            go.transform.SetAsFirstSibling();
            gameObjects.AddLast(go);
            return go;
        }

        /// <summary>
        /// 指定した GameObject を破棄する.
        /// </summary>
        /// <param name="obj">Object.</param>
        public virtual void DestroyGameObject(GameObject obj) {
            if (obj == null) {
                return;
            }
            // Removes the object from the owned list, whether or not this scene created it, then
            // destroys it; Unity carries out Destroy at the end of the current frame.
            gameObjects.Remove(obj);
            GameObject.Destroy(obj);
        }
        
        /// <summary>
        /// 非同期にアセットバンドルを非同期読み込みする.
        /// </summary>
        [DebugEntity(Caption = "アセットバンドルをロード", Order = 1000000, Separate = true)]
        public virtual ILoadAction<AssetBundle> LoadAssetBundle(string assetBundleName, float timeout = Scene.DefaultTimeout) {
            if (IsFinished) {
                throw new InvalidOperationException("シーンは既に終了しています.");
            }
            var download = AssetBundleManager.LoadAssetBundle(assetBundleName, timeout);
            // The name is recorded before the load ends, so cleanup unloads it even if the scene
            // finishes mid-download; the listener removes it again unless the load succeeds.
            assetBundles.AddLast(assetBundleName);
            // The same handler serves completion and cancellation, and the listener registers
            // itself with the current coroutine processor, so no reference needs to be kept.
            new ActionListener(
                download,
                () => { OnAssetBundleLoadEnd(assetBundleName, download); },
                () => { OnAssetBundleLoadEnd(assetBundleName, download); }
                );
            return download;
        }

        /// <summary>
        /// 非同期にアセットバンドル群を非同期読み込みする.
        /// </summary>
        /// <param name="assetBundleNames">Asset bundle names.</param>
        public virtual ILoadAction<AssetBundleList> LoadAssetBundles(params string[] assetBundleNames) {
            return LoadAssetBundles(DefaultTimeout, assetBundleNames);
        }

        /// <summary>
        /// 非同期にアセットバンドル群を非同期読み込みする.
        /// </summary>
        /// <param name="assetBundleNames">Asset bundle names.</param>
        public virtual ILoadAction<AssetBundleList> LoadAssetBundles(IEnumerable<string> assetBundleNames) {
            return LoadAssetBundles(DefaultTimeout, assetBundleNames);
        }

        /// <summary>
        /// 非同期にアセットバンドル群を非同期読み込みする.
        /// </summary>
        /// <param name="timeout">Timeout.</param>
        /// <param name="assetBundleNames">Asset bundle names.</param>
        public virtual ILoadAction<AssetBundleList> LoadAssetBundles(float timeout, params string[] assetBundleNames) {
            if (IsFinished) {
                throw new InvalidOperationException("シーンは既に終了しています.");
            }
            return new MultipleAssetBundleLoader(this, timeout, assetBundleNames);
        }

        /// <summary>
        /// 非同期にアセットバンドル群を非同期読み込みする.
        /// </summary>
        /// <param name="timeout">Timeout.</param>
        /// <param name="assetBundleNames">Asset bundle names.</param>
        public virtual ILoadAction<AssetBundleList> LoadAssetBundles(float timeout, IEnumerable<string> assetBundleNames) {
            if (IsFinished) {
                throw new InvalidOperationException("シーンは既に終了しています.");
            }
            return new MultipleAssetBundleLoader(this, timeout, assetBundleNames);
        }

        /// <summary>
        /// アセットバンドルをアンロードする.
        /// </summary>
        [DebugEntity(Caption = "アセットバンドルをアンロード", Order = 1000100)]
        public virtual void UnloadAssetBundle(string assetBundleName) {
            if (IsFinished) {
                throw new InvalidOperationException("シーンは既に終了しています.");
            }
            AssetBundleManager.UnloadAssetBundle(assetBundleName);
            // LinkedList.Remove drops only the first matching entry, so a bundle name recorded
            // twice is still recorded once after a single unload.
            assetBundles.Remove(assetBundleName);
        }
        
        /// <summary>
        /// アセットを非同期読み込みする.
        /// </summary>
        [DebugEntity(Caption = "アセットをロード", Order = 1000200)]
        public virtual IAction<T> LoadAsset<T>(string assetBundleName, string assetName) where T : UnityEngine.Object {
            if (IsFinished) {
                throw new InvalidOperationException("シーンは既に終了しています.");
            }
            // The scene does not track loaded assets; it tracks only the bundles it loaded itself.
            return AssetBundleManager.LoadAsset<T>(assetBundleName, assetName);
        }
        
        /// <summary>
        /// アセットを非同期読み込みする.
        /// </summary>
        public virtual IAction<T[]> LoadAssets<T>(string assetBundleName, IEnumerable<string> assetNames) where T : UnityEngine.Object {
            if (IsFinished) {
                throw new InvalidOperationException("シーンは既に終了しています.");
            }
            return AssetBundleManager.LoadAssets<T>(assetBundleName, assetNames);
        }

        /// <summary>
        /// アセットを非同期読み込みする.
        /// </summary>
        public virtual IAction<T[]> LoadAllAssets<T>(string assetBundleName) where T : UnityEngine.Object {
            if (IsFinished) {
                throw new InvalidOperationException("シーンは既に終了しています.");
            }
            return AssetBundleManager.LoadAllAssets<T>(assetBundleName);
        }

        /// <summary>
        /// このシーンが実行するコルーチンプロセッサを取得する .
        /// </summary>
        [DebugEntity(Caption = "コルーチンプロセッサ", Order = 1001000, Separate = true)]
        public CoroutineProcessor Processor { get { return mainCoroutine; } }

        /// <summary>
        /// 毎フレーム呼ばれる.
        /// </summary>
        public virtual void Update() {
            // A finished scene does nothing further, so updates after cleanup have no effect.
            if (mainCoroutine == null) {
                return;
            }
            // Pushed so that Scene.Current names this scene while its coroutine and the tasks
            // registered inside it run, including nested child scenes.
            stack.Push(this);
            try {
                mainCoroutine.Update();
            } catch (Exception e) {
                // The exception is stored before being rethrown wrapped in SceneException. This
                // keeps IsFinished false and skips the cleanup below on every later Update.
                exception = e;
                throw new SceneException(this, e);
            } finally {
                stack.Pop();
            }
            // Cleanup runs in this order: subclass hook, Finished event, removal from the
            // application, owned GameObjects and bundles, then detaching from the parent.
            // mainCoroutine is nulled last, so the hooks still see an unfinished scene, and
            // objects they create are released right after.
            if (exception == null && mainCoroutine.IsFinished) {
                OnFinished();
                if (Finished != null) {
                    Finished();
                }
                Application.Instance.OnSceneRemoved(this);
                DestroyAllGameObjects();
                UnloadAllAssetBundles();
                if (parent != null) {
                    parent.OnRemoveChild(this);
                }
                parent = null;
                mainCoroutine = null;
            }
        }

        /// <summary>
        /// キャンセルする.
        /// </summary>
        [DebugEntity(Caption = "キャンセル要求", Order = 1010000, Separate = true)]
        public virtual void Cancel() {
            // Cancel on a finished scene is ignored; otherwise it only sets the processor's flag,
            // which Main must observe.
            if (IsFinished) {
                return;
            }
            mainCoroutine.Cancel();
        }

        /// <summary>
        /// キャンセルされたかどうかを取得する .
        /// </summary>
        public bool IsCanceled {
            get {
                // A finished scene reports false, because its processor reference is gone.
                if (IsFinished) {
                    return false;
                }
                return mainCoroutine.IsCanceled;
            }
        }

        /// <summary>
        /// シーンが終了したときに呼ばれる.
        /// </summary>
        protected virtual void OnFinished() {
        }

        /// <summary>
        /// アセットバンドルの読み込みが終了したときに呼ばれる.
        /// </summary>
        /// <param name="assetBundleName">Asset bundle name.</param>
        /// <param name="download">Download.</param>
        private void OnAssetBundleLoadEnd(string assetBundleName, ILoadAction<AssetBundle> download) {
            // Any result other than success, including after a cancel, drops the name so that
            // cleanup does not unload a bundle that did not load.
            if (download.Result != HttpResult.Success) {
                assetBundles.Remove(assetBundleName);
            }
        }

        /// <summary>
        /// 所有しているすべての GameObject を破壊する.
        /// </summary>
        private void DestroyAllGameObjects() {
            foreach (var go in gameObjects) {
                // Entries Unity has already destroyed compare equal to null and are skipped.
                if (go != null) {
                    GameObject.Destroy(go);
                }
            }
            gameObjects.Clear();
        }

        /// <summary>
        /// 自らが読み込んでいるすべてのアセットバンドルをアンロードする.
        /// </summary>
        private void UnloadAllAssetBundles() {
            foreach (var assetBundleName in assetBundles) {
                AssetBundleManager.UnloadAssetBundle(assetBundleName);
            }
            assetBundles.Clear();
        }

        /// <summary>
        /// 子シーンを登録する.
        /// </summary>
        private void OnAppendChild(Scene childScene) {
            // Children are kept in creation order, which TraverseSceneTree follows.
            children.AddLast(childScene);
        }

        /// <summary>
        /// 子シーンをデ・リストする.
        /// </summary>
        private void OnRemoveChild(Scene childScene) {
            children.Remove(childScene);
        }
    }
}
