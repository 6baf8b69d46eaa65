/*
 * Downloads an asset bundle over HTTP and exposes the bundle, its raw bytes, status, error and
 * elapsed time. Each constructor builds an HttpRequest and registers itself as a task on the
 * current CoroutineProcessor. Update waits for the request to finish, copies the result, bundle
 * and bytes, records the time, then disposes the request and drops it. A null request field is the
 * finished state, reached both by completion and by Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Priratix {
	public class AssetBundleDownloader : ILoadAction<AssetBundle>, ICancelableAction, ITask<HttpResult> {

		string uri;
		HttpRequest	http;
		HttpResult	result;
		string		error;
		AssetBundle	bundle;
		byte[]		bytes;
		float		time;

		public AssetBundleDownloader(string uri, float timeout = 0f ) : this(uri, null, null, timeout ) {}

		public AssetBundleDownloader(string uri, byte[] postData, float timeout = 0f ) : this(uri, postData, null, timeout ) {}

		public AssetBundleDownloader(string uri, byte[] postData, Dictionary<string /* key */, string /* value */> headers, float timeout = 0f ) {
			this.uri = uri;
			this.http = new HttpRequest( uri, postData, headers, timeout );
			CoroutineProcessor.AppendTaskToCurrent(this);
		}

		public AssetBundleDownloader(string uri, Hash128 hash, uint crc, float timeout = 0f) {
			this.uri = uri;
			this.http = new HttpRequest(uri, hash, crc, timeout);
			CoroutineProcessor.AppendTaskToCurrent(this);
		}

		AssetBundle ILoadAction<AssetBundle>.Data {
			get {
				return this.AssetBundle;
			}
		}

		void ITask.Update() {
			if( this.IsFinished ) {
				return;
			}

			if( http.IsFinished ) {
				result = http.Result;
				// A successful HTTP result becomes Error when there is no bundle or no bytes; if
				// both checks fail, the bytes message replaces the bundle message.
				if( result == HttpResult.Success ) {
					WWW www = http.WWW;

					bundle = www.assetBundle;
					if( bundle == null ) {
						error = "ダウンロードに失敗したか、或いはアセットバンドルではありません.";
						result = HttpResult.Error;
					}

					bytes = www.bytes;
					if (bytes == null) {
						error = "アセットバンドルのバイトデータを取得できませんでした.";
						result = HttpResult.Error;
					}
				} else {
					error = http.ErrorMessage;
				}

				// Real seconds from the request's begin time to the update that saw it finish,
				// e.g. begin 2.0 and seen at 5.5 gives 3.5.
				time = UnityEngine.Time.realtimeSinceStartup - http.BeginTime;

				http.Dispose();
				http = null;
			}
		}

		public bool IsFinished {
			get {
				return this.http == null;
			}
		}

		public string Uri {
			get {
				return this.uri;
			}
		}

		public float Progress {
			get {
				if( this.http != null ) {
					return this.http.Progress;
				}
				else {
					// Once finished, progress is 1 only on success; any other result reports 0.
					return ( result != HttpResult.Success ) ? 0.0f : 1.0f;
				}
			}
		}

		public HttpResult Result {
			get {
				return this.result;
			}
		}

		public string ErrorMessage {
			get {
				return error;
			}
		}

		public AssetBundle AssetBundle {
			get {
				return this.bundle;
			}
		}

		public byte[] Bytes {
			get {
				return this.bytes;
			}
		}

		public float Time {
			get {
				return this.time;
			}
		}

		public void Cancel() {
			if( this.IsFinished ) {
				return;
			}
			this.http.Cancel();
			// Result, bundle, bytes and time are left unset, so they keep their initial values.
			this.http = null;
		}

		public override string ToString() {
			StringBuilder buf = new StringBuilder();
			buf.Append( uri );
			buf.Append( "(" );
			// Pending shows a whole percentage, e.g. 0.425 gives "uri(42%)"; otherwise the result
			// name and any error, as "uri(Error - message)".
			if( this.result == HttpResult.Pending ) {
				buf.Append( (int)( this.Progress * 100 ) );
				buf.Append( "%" );
			}
			else {
				buf.Append( this.result.ToString() );
				if( string.IsNullOrEmpty( error ) == false ) {
					buf.Append( " - " );
					buf.Append( error );
				}
			}
			buf.Append( ")" );
			return buf.ToString();
		}
	}
}
