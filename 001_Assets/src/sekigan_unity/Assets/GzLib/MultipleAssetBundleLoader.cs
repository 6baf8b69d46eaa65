using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Priratix
{
    /// <summary>
    /// シーンの所有物として複数のアセットバンドルをまとめて読み込む.
    /// </summary>
    public class MultipleAssetBundleLoader : ILoadAction<IEnumerable<AssetBundle>> {
        /// <summary>個々の読み込み.</summary>
        private List<ILoadAction<AssetBundle>> loads;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="owner">アセットバンドルを所有するシーン.</param>
        /// <param name="timeout">タイムアウト秒数.</param>
        /// <param name="assetBundleNames">アセットバンドル名.</param>
        public MultipleAssetBundleLoader(Scene owner, float timeout, IEnumerable<string> assetBundleNames) {
            loads = assetBundleNames.Select(name => owner.LoadAssetBundle(name, timeout)).ToList();
        }

        /// <summary>
        /// すべての読み込みが完了したかどうかを取得する.
        /// </summary>
        public bool IsFinished { get { return loads.All(l => l.IsFinished); } }

        /// <summary>
        /// 完了までは None, すべて成功したら Success, そうでなければ最初の失敗の結果.
        /// </summary>
        public HttpResult Result {
            get {
                if (!IsFinished) {
                    return HttpResult.None;
                }
                var failed = loads.FirstOrDefault(l => l.Result != HttpResult.Success);
                return failed == null ? HttpResult.Success : failed.Result;
            }
        }

        /// <summary>読み込み元の一覧.</summary>
        public string Uri { get { return string.Join(", ", loads.Select(l => l.Uri).ToArray()); } }

        /// <summary>進捗の平均.</summary>
        public float Progress { get { return loads.Count == 0 ? 1f : loads.Average(l => l.Progress); } }

        /// <summary>最初のエラーメッセージ.</summary>
        public string ErrorMessage { get { return loads.Select(l => l.ErrorMessage).FirstOrDefault(m => !string.IsNullOrEmpty(m)); } }

        /// <summary>読み込んだアセットバンドル.</summary>
        public IEnumerable<AssetBundle> Data { get { return loads.Select(l => l.Data).ToArray(); } }

        /// <summary>最も時間のかかった読み込みの秒数.</summary>
        public float Time { get { return loads.Count == 0 ? 0f : loads.Max(l => l.Time); } }

        /// <summary>
        /// すべての読み込みをキャンセルする.
        /// </summary>
        public void Cancel() {
            foreach (var load in loads) {
                load.Cancel();
            }
        }
    }
}
