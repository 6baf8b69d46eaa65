/*
 * Application component with four jobs. It builds the root scene from two references assigned in
 * the inspector. It keeps the asset bundle variant list in line with the current language. It
 * reads the asset bundle version once from a Resources text asset. It answers the Escape key with
 * a dialog asking whether to quit. The dialog runs as a CoroutineProcessor stored in exitProcess,
 * and a new one starts only when no earlier one is still running.
 */
#define DEBUG
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml.Serialization;
using Priratix;
using KiiCorp.Cloud.Storage;

namespace Forest
{

    public class ForestApplication : MonoBehaviour, IApplication
    {
        public const string AssetBundleBaseURI = "http://assets.example/forest/cloud/";

        public bool show = true;

        public bool showFPS = true;

        IAction exitProcess;

        [SerializeField]
        private KiiCorp.Cloud.Unity.KiiInitializeBehaviour kiiInitializeBehaviour;

        [SerializeField]
        private PushManager pushManager;

        private Language language;

        [DebugEntity(Caption = "カレント言語", Order = 100)]
        public Language CurrentLanguage
        {
            get { return language; }
            set
            {
                // Setting the language immediately rewrites the asset bundle variants.
                language = value;
                UpdateVariants();
            }
        }

        /// <summary>
        /// ルートシーンを生成します.
        /// </summary>
        public Priratix.Scene CreateRootScene()
        {
            // Both references must be assigned in the inspector; either one missing throws before
            // RootScene is built.
            if (this.kiiInitializeBehaviour == null)
            {
                throw new System.InvalidOperationException("Forest Application コンポーネントのプロパティに、使用する Kii Initialize Behaviour を指定してください.");
            }
            if (this.pushManager == null)
            {
                throw new System.InvalidOperationException("Forest Application コンポーネントのプロパティに、使用する Push Manager を指定してください.");
            }
            return new RootScene(this.kiiInitializeBehaviour, this.pushManager);
        }

        private void UpdateVariants()
        {
            var variants = AssetBundleManager.Variants;
            // Removes every variant named after any Language value, then adds the current one
            // unless it is jpn, which uses none. With variants hd and eng, switching to jpn leaves
            // only hd; switching to eng restores hd and eng.
            variants.RemoveAll(v =>
                Enum.GetNames(typeof(Language)).Contains(v)
            );
            if (language != Language.jpn)
            {
                AssetBundleManager.Variants.Add(language.ToString());
            }
        }

        private static int assetBundleCurrentVersion;
        /// <summary>
        /// アセットバンドルの現在のバージョンを取得します.
        /// </summary>
        public static int GetAssetBundleCurrentVersion()
        {
            // Zero means not loaded yet; later calls return the cached value without touching
            // Resources.
            if (assetBundleCurrentVersion != 0)
            {
                return assetBundleCurrentVersion;
            }
            var name = "AssetBundleVersion";
            var textAsset = Resources.Load<TextAsset>(name);
            if (textAsset == null)
            {
                throw new System.InvalidOperationException("アセットバンドルバージョンファイルが見つかりません.");
            }
            // The text must parse as an integer or int.Parse throws. A file holding 0 is reread on
            // every call.
            assetBundleCurrentVersion = int.Parse(textAsset.text);
            return assetBundleCurrentVersion;

        }

        public bool AppExitProcessIsRunning
        {
            get
            {
                // False before the first Escape press and again once a dialog has been cancelled.
                return exitProcess != null && !exitProcess.IsFinished;
            }
        }

        /// <summary>
        /// [ESC]を押した時
        /// </summary>
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape)
                && !AppExitProcessIsRunning)
            {
                // The running check stops a second press from opening a second dialog.
                exitProcess = new CoroutineProcessor(AppExitProcess());
            }
        }

        IEnumerable<IAction> AppExitProcess()
        {
            var dialog =
                AndroidNativeDialog.Show("プリファラ", "アプリを終了します。\nよろしいですか？",
                    "終了",
                    "キャンセル");
            yield return dialog;
            if (dialog.Result == AndroidNativeDialog.ResultCode.Yes)
            {
                // 終了
                UnityEngine.Application.Quit();
                // Yields a wait whose condition is always true, so this process stays unfinished
                // after Quit is requested and Escape cannot reopen the dialog.
                yield return new While(()=>true);
            }
        }

        public bool showInEditor;

        public void Start()
        {
            // Turns off Unity's GUILayout pass for this component's OnGUI.
            useGUILayout = false;
        }

    }

}
