/*
 * Runs the boot sequence: shows a loading throbber, reads the saved language, then connects to the
 * store and initializes the asset bundle manager. Each of these two steps is retried, with a retry
 * dialog after every failure, until it succeeds. The language is stored on the application only
 * after both succeed. GetAssetBundleSettings supplies the base address, version and language
 * variant for the initialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Priratix;
using UnityEngine;
using Forest;

namespace Forest
{
    /// <summary>
    /// 起動シーン.
    /// </summary>
    public class BootScene : SceneBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BootScene() { }

        /// <summary>
        /// シーン名.
        ///   各シーンに適切な名前を入れること.
        /// </summary>
        public override string Name { get { return "Boot"; } }

        protected override IEnumerable<IAction> Main()
        {
            var forestApp = (ForestApplication)Priratix.Application.Instance.ApplicationInterface;

            // ローディングスロバーの表示.
            yield return Throbber.Instance.Open(1.0f);

            // 言語を取得 (取得できない場合は日本語)
            var language = (Language)Enum.Parse(typeof(Language), PlayerPrefs.GetString("Language", Language.JP.ToString()));

            // loadStore resets the state to None before connecting, so the Until below waits for
            // this attempt's outcome rather than an earlier one.
            while (true)
            {
                PurchaseManager.instance.loadStore();

                // 終了を待つ
                yield return new Until(() => PurchaseManager.instance.GetStoreKitState != StoreKitState.None);

                // ストアキットの状態が成功以外はやり直し
                if (PurchaseManager.instance.GetStoreKitState == StoreKitState.Success)
                {
                    break;
                }
                // Any state other than Success, including Failure, reconnects once the dialog
                // closes.
                yield return MessageDialog.OpenRawMessage("サーバに接続できませんでした。\n電波状態の良いところで\nリトライしてください。", "リトライ");
            }

            // アセットバンドルマネージャの初期化
            var settings = this.GetAssetBundleSettings(language);
            while (true)
            {
                var init = AssetBundleManager.Initialize(settings);
                yield return init;
                if (init.Result)
                {
                    break;
                }
                yield return MessageDialog.OpenRawMessage("サーバに接続できませんでした。\n電波状態の良いところで\nリトライしてください。", "リトライ");
            }

            forestApp.CurrentLanguage = language;

            // Throbber閉じる
            yield return Throbber.Instance.Close();
        }

        /// <summary>
        /// アセットバンドルへのアクセス先・アクセス方法の設定を返す.
        /// </summary>
        public AssetBundleSettings GetAssetBundleSettings(Language language)
        {
            const string BASE_URI = "https://assets.example/forest/cloud/";

            var settings = new AssetBundleSettings();

            var baseURI = BASE_URI;
            // A bundled AssetBundleBaseURI text resource, trimmed of whitespace, overrides the
            // default address.
            var baseURISetting = Resources.Load<TextAsset>("AssetBundleBaseURI");
            if (baseURISetting != null)
            {
                baseURI = baseURISetting.text.Trim();
            }
            // Guarantees a trailing slash, e.g. "host/path" becomes "host/path/".
            if (!baseURI.EndsWith("/"))
            {
                baseURI += "/";
            }
            settings.BaseURI = baseURI;

            settings.Version = ForestApplication.GetAssetBundleCurrentVersion();
            settings.Variants = null;
            // JP uses no variant; any other language uses one variant named after its enum value.
            if (language != Language.JP)
            {
                settings.Variants = new string[] { language.ToString() };
            }
            return settings;
        }
    }
}
