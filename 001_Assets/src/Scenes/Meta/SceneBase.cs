/*
 * Base class for the game's scenes, adding loaders that keep retrying asset-bundle downloads until
 * they succeed. Each attempt calls the scene's LoadAssetBundles with the given timeout. On failure
 * a dialog asks the player to retry, and the loop ends only on success or when its coroutine is
 * canceled. Every public property of the loader reflects the most recent attempt.
 */
using System.Collections.Generic;
using Priratix;
using UnityEngine;

namespace Forest
{
    public abstract class SceneBase : Scene
    {
        /// <summary>
        /// Before the first attempt exists, the properties return neutral values: null Uri,
        /// ErrorMessage and Data, zero Progress and Time, and HttpResult.None.
        /// </summary>
        private class InfiniteRetryMultipleAssetBundleLoader : IAction<HttpResult>, ILoadAction<IEnumerable<AssetBundle>>
        {
            private ILoadAction<IEnumerable<AssetBundle>> loader;
            private CoroutineProcessor coroutine;

            public InfiniteRetryMultipleAssetBundleLoader(
                SceneBase scene,
                float timeout,
                IEnumerable<string> assetBundles )
            {
                this.coroutine = new CoroutineProcessor( this.Process( scene, assetBundles, timeout ) );
            }

            public string Uri { get { return loader == null ? null : loader.Uri; } }

            public float Progress { get { return loader == null ? 0 : loader.Progress; } }
            /// <summary>
            /// The loader is finished when the retry coroutine ends, after a successful attempt or
            /// a cancel. Result then shows the outcome of the last attempt, which after a cancel
            /// may not be Success.
            /// </summary>
            public bool IsFinished { get { return this.coroutine == null || this.coroutine.IsFinished; } }
            public HttpResult Result { get { return loader == null ? HttpResult.None : loader.Result; } }
            public string ErrorMessage { get { return loader == null ? null : loader.ErrorMessage; } }
            public IEnumerable<AssetBundle> Data { get { return loader == null ? null : loader.Data; } }
            public float Time { get { return loader == null ? 0 : loader.Time; } }

            public void Cancel()
            {
                // Cancelling a loader that has already finished does nothing.
                if( this.IsFinished ) return;
                coroutine.Cancel();
            }

            private IEnumerable<IAction> Process( Scene scene, IEnumerable<string> assetBundles, float timeout )
            {
                while( !CoroutineProcessor.Current.IsCanceled )
                {
                    loader = scene.LoadAssetBundles( timeout, assetBundles );
                    yield return loader;
                    // A new loader is created for each attempt, and the next attempt starts only
                    // after the retry dialog action completes.
                    if( loader.Result == HttpResult.Success ) break;
                    yield return MessageDialog.OpenRawMessage( "サーバに接続できませんでした。\n電波状態の良いところで\nリトライしてください。", "リトライ" );
                }
            }
        }

        protected SceneBase()
        {
        }

        /// アセットバンドル読み込みに失敗しても失敗を報告しない、無限リトライのローダを取得する
        public ILoadAction<IEnumerable<AssetBundle>> LoadAssetBundlesWithInfiniteRetry(
            params string[] assetBundleNames )
        {
            // The overloads without a timeout argument pass 60.0.
            return this.LoadAssetBundlesWithInfiniteRetry( 60.0F, assetBundleNames );
        }

        public ILoadAction<IEnumerable<AssetBundle>> LoadAssetBundlesWithInfiniteRetry(
            float timeout, params string[] assetBundleNames )
        {
            return new InfiniteRetryMultipleAssetBundleLoader( this, timeout, assetBundleNames );
        }

        /// アセットバンドル読み込みに失敗しても失敗を報告しない、無限リトライのローダを取得する
        public ILoadAction<IEnumerable<AssetBundle>> LoadAssetBundlesWithInfiniteRetry(
            IEnumerable<string> assetBundleNames )
        {
            return this.LoadAssetBundlesWithInfiniteRetry( 60.0F, assetBundleNames );
        }

        public ILoadAction<IEnumerable<AssetBundle>> LoadAssetBundlesWithInfiniteRetry(
            float timeout, IEnumerable<string> assetBundleNames )
        {
            return new InfiniteRetryMultipleAssetBundleLoader( this, timeout, assetBundleNames );
        }
    }
}
