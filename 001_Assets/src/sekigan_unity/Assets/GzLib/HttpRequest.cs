using UnityEngine;
using System;
using System.Collections.Generic;

namespace Priratix
{
    /// <summary>
    /// WWW による HTTP 通信. 状態を問い合わせるたびに進行を確認するので、更新を呼ぶ必要はない.
    /// </summary>
    public class HttpRequest : IDisposable {
        /// <summary>通信.</summary>
        private WWW www;

        /// <summary>タイムアウト秒数 (0 以下ならタイムアウトしない).</summary>
        private float timeout;

        /// <summary>結果.</summary>
        private HttpResult result = HttpResult.Pending;

        /// <summary>エラーメッセージ.</summary>
        private string errorMessage;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="uri">URI.</param>
        /// <param name="postData">POST するデータ. null なら GET.</param>
        /// <param name="headers">追加のヘッダ.</param>
        /// <param name="timeout">タイムアウト秒数 (0 以下ならタイムアウトしない).</param>
        public HttpRequest(string uri, byte[] postData, Dictionary<string, string> headers, float timeout) {
            this.www = headers != null ? new WWW(uri, postData, headers) : new WWW(uri, postData);
            this.timeout = timeout;
            this.BeginTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// アセットバンドルを取得するコンストラクタ.
        /// </summary>
        /// <param name="uri">URI.</param>
        /// <param name="hash">アセットバンドルのハッシュ.</param>
        /// <param name="crc">アセットバンドルの CRC.</param>
        /// <param name="timeout">タイムアウト秒数 (0 以下ならタイムアウトしない).</param>
        public HttpRequest(string uri, Hash128 hash, uint crc, float timeout) {
            this.www = WWW.LoadFromCacheOrDownload(uri, hash, crc);
            this.timeout = timeout;
            this.BeginTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// 通信を開始した時刻 (realtimeSinceStartup).
        /// </summary>
        public float BeginTime { get; private set; }

        /// <summary>
        /// 完了したかどうかを取得する.
        /// </summary>
        public bool IsFinished { get { return Result != HttpResult.Pending; } }

        /// <summary>
        /// 結果を取得する. 完了するまでは Pending.
        /// </summary>
        public HttpResult Result {
            get {
                Poll();
                return result;
            }
        }

        /// <summary>
        /// 通信に使った WWW を取得する.
        /// </summary>
        public WWW WWW { get { return www; } }

        /// <summary>
        /// 失敗時のエラーメッセージを取得する.
        /// </summary>
        public string ErrorMessage {
            get {
                Poll();
                return errorMessage;
            }
        }

        /// <summary>
        /// 進捗 (0 から 1) を取得する.
        /// </summary>
        public float Progress { get { return www.progress; } }

        /// <summary>
        /// 通信をキャンセルする.
        /// </summary>
        public void Cancel() {
            if (IsFinished) {
                return;
            }
            result = HttpResult.Canceled;
            errorMessage = "キャンセルされました.";
            www.Dispose();
        }

        /// <summary>
        /// 通信を破棄する.
        /// </summary>
        public void Dispose() {
            www.Dispose();
        }

        /// <summary>
        /// 通信の進行を確認する.
        /// </summary>
        private void Poll() {
            if (result != HttpResult.Pending) {
                return;
            }
            if (www.isDone) {
                errorMessage = www.error;
                if (string.IsNullOrEmpty(errorMessage)) {
                    result = HttpResult.Success;
                } else if (char.IsDigit(errorMessage[0])) {
                    // サーバは応答したが対象を返さなかった (404 など).
                    result = HttpResult.NotAvailable;
                } else {
                    result = HttpResult.Error;
                }
            } else if (timeout > 0 && Time.realtimeSinceStartup - BeginTime >= timeout) {
                result = HttpResult.TimedOut;
                errorMessage = "タイムアウトしました. (" + www.url + ")";
                www.Dispose();
            }
        }
    }
}
