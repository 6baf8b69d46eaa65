/*
 * Runs the top-level scene loop. The constructor enables the Kii client and push objects. Main
 * runs the boot scene once, then repeats the main scene until the running coroutine is canceled.
 * Between main-scene runs it unloads unused Unity resources and pauses for half a second of
 * unscaled time, so each new main scene starts after the previous one's assets have been released.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Priratix;
using KiiCorp.Cloud.Unity;

namespace Forest
{
    public class RootScene : SceneBase
    {
        private ServerSettings serverSettings;

        public RootScene( KiiInitializeBehaviour kiiInitializer, PushManager pushManager )
        {
            this.SetupKiiServer( kiiInitializer, pushManager );
        }
        public override string Name { get { return "ROOT"; } }

        protected override IEnumerable<IAction> Main()
        {
            var position = global::Priratix.Fade.Instance.transform.localPosition;
            position.z = -100;
            global::Priratix.Fade.Instance.transform.localPosition = position;
            // Fade is moved to z -100 and snapped to black with zero duration before the boot
            // scene starts.
            yield return Fade.Instance.Begin( UnityEngine.Color.black, UnityEngine.Color.black, 0f );

            yield return new BootScene();
            while( !global::Priratix.CoroutineProcessor.Current.IsCanceled )
            {
                var scene = new MainScene();
                yield return scene;
                yield return this.UnloadUnusedAssets();
                yield return new UnscaledTimer( 0.5f );
            }
        }

        private IAction UnloadUnusedAssets()
        {
            var unloading = UnityEngine.Resources.UnloadUnusedAssets();
            // This wraps the AsyncOperation in an Until that polls isDone, so callers can yield on
            // it like any other action.
            return new Until( () => unloading.isDone );
        }

        #region サーバ設定

        private void SetupKiiServer( KiiInitializeBehaviour kiiInitializer, PushManager pushManager )
        {
            var settings = new ServerSettings();
            settings.appID = kiiInitializer.AppID;
            settings.appKey = kiiInitializer.AppKey;
            // クライアントを有効にする
            kiiInitializer.gameObject.SetActive( true );
            pushManager.gameObject.SetActive( true );
            this.serverSettings = settings;
        }

        private void SaveServerSettings()
        {
        }

        private class ServerSettings
        {
            public string appID = null;
            public string appKey = null;
        }

        #endregion サーバ設定
    }
}
