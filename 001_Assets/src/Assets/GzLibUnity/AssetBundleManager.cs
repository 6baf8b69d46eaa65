/*
 * Loads asset bundles at runtime from a downloaded manifest, shares each bundle among callers by
 * reference count, and keeps downloaded bytes in a disk cache. Initialize builds the base URI and
 * starts a coroutine that fetches the URI lookup table and then manifest.json. The public loaders
 * all read that manifest, so Initialize must finish first. A bundle request maps the name to its
 * variant, reuses or creates an ABLoadAction in the static memory cache, and joins the loads of
 * its dependencies, so the action waits for all of them. Asset loads wrap the bundle action in
 * AssetLoader, and unloading lowers counts until AssetBundleCacheInfo unloads or cancels the
 * bundle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.Rendering;

namespace Priratix
{
	public static class AssetBundleManager
	{
		/// <summary>
		/// Pairs one bundle load action with two counters: references taken by LoadAssetBundle
		/// calls, and asset loads still running. Setting either counter checks again whether the
		/// bundle can be released.
		/// </summary>
		class AssetBundleCacheInfo
		{
			int refCount;
			int loadCount;

			public AssetBundleCacheInfo(ABLoadAction action)
			{
				this.DownloadAction = action;
				// Created by the first request, so the count starts at 1; later requests for the
				// same key add to it in LoadAssetBundle_i.
				this.refCount = 1;
				this.loadCount = 0;
			}

			public ABLoadAction DownloadAction { get; private set; }
			public int ReferenceCount
			{
				get { return refCount; }
				set { refCount = value; Refresh(); }
			}
			public int AsyncLoadCount
			{
				get { return loadCount; }
				set { loadCount = value; Refresh(); }
			}

			public override string ToString()
			{
				var builder = new StringBuilder();
				builder.Append(this.GetType().Name);
				builder.Append(": ");
				builder.Append(this.DownloadAction.ToString());
				builder.Append("[");
				builder.Append(this.ReferenceCount);
				builder.Append("]");
				return builder.ToString();
			}

			/// <summary>
			/// Releases the bundle only once both counters are zero or below: a pending download
			/// (result None) is cancelled, and a successful one is unloaded with false, which keeps
			/// assets already taken from it alive. Other results have nothing to release. Because
			/// every setter calls this, a bundle removed from the cache while an AssetLoader still
			/// runs is released when that loader's finally block lowers the load count.
			/// </summary>
			void Refresh()
			{
				if (refCount <= 0 && loadCount <= 0)
				{
					switch (this.DownloadAction.Result)
					{
					case HttpResult.None:
						this.DownloadAction.Cancel();
						break;
					case HttpResult.Success:
						this.DownloadAction.Data.Unload(false);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Runs a load as a coroutine that waits first for the bundle download and then for the
		/// asset load built by the delegate, and exposes the delegate's result once done.
		/// </summary>
		class AssetLoader<U> : IAction<U> where U : class
		{
			IAction coroutine;
			U result;

			public AssetLoader(AssetBundleCacheInfo info, Func<IAction<U>> loadDelegate)
			{
				coroutine = new CoroutineProcessor(Load(info, loadDelegate));
			}

			public bool IsFinished
			{
				get { return coroutine == null || coroutine.IsFinished; }
			}

			public U Result
			{
				get { return result; }
			}

			IEnumerable<IAction> Load(AssetBundleCacheInfo info, Func<IAction<U>> loadDelegate)
			{
				// Raising the load count before waiting keeps Refresh from unloading the bundle
				// during the read, even if its last reference is dropped meanwhile; the finally
				// block lowers it again when the coroutine completes, throws or has its enumerator
				// disposed.
				++info.AsyncLoadCount;

				try
				{
					var download = info.DownloadAction;
					yield return download;

					// The delegate is called only after the download has finished, because it
					// reads DownloadAction.Data, which comes from that download.
					var loader = loadDelegate();
					yield return loader;

					this.result = loader.Result;
				}
				finally
				{
					--info.AsyncLoadCount;
				}
			}
		}

		/// <summary>
		/// One bundle download plus the actions of its dependencies added through Join. It succeeds
		/// only if every one of them succeeds, and it calls the handler with itself when processing
		/// ends.
		/// </summary>
		class ABLoadAction : ILoadAction<AssetBundle>
		{
			AssetBundleDownloader download;
			Action<ABLoadAction> handler;
			HttpResult result;
			LinkedList<ABLoadAction> subActions = new LinkedList<ABLoadAction>();
			CoroutineProcessor coroutine;
			float time;
			string error;

			public ABLoadAction(AssetBundleDownloader download, Action<ABLoadAction> handler)
			{
				this.download = download;
				this.handler = handler;
				this.coroutine = new CoroutineProcessor(Process());
			}

			public void Cancel()
			{
				// A finished action has nothing to stop; otherwise the download, every joined
				// dependency and the coroutine are cancelled.
				if (this.IsFinished) { return; }

				foreach (var a in AllActions)
				{
					a.Cancel();
				}

				if (coroutine != null)
				{
					coroutine.Cancel();
				}
			}

			/// <summary>
			/// LoadDependencies joins each dependency action right after the parent is created; a
			/// dependency action from the cache may be joined to several parents.
			/// </summary>
			public void Join(ABLoadAction sub)
			{
				if (sub == null)
				{
					throw new ArgumentNullException("sub");
				}
				subActions.AddLast(sub);
			}

			public string Uri
			{
				get { return download.Uri; }
			}
			public float Progress
			{
				// Averages the main download and each dependency with equal weight regardless of
				// size; e.g. a finished download with one dependency at 0.5 reports 0.75.
				get { return AllActions.Average(a => a.Progress); }
			}
			public string ErrorMessage
			{
				get { return error; }
			}
			public UnityEngine.AssetBundle Data
			{
				get { return download.AssetBundle; }
			}
			public byte[] Bytes
			{
				get { return download.Bytes; }
			}

			public bool IsFinished
			{
				// Finished means the Process coroutine has run to its end, which is after the
				// handler has been called.
				get { return coroutine != null && coroutine.IsFinished; }
			}

			public HttpResult Result
			{
				get { return result; }
			}

			public float Time
			{
				get { return time; }
			}

			/// <summary>
			/// Yields the bundle's own download first, then each joined dependency in join order.
			/// </summary>
			IEnumerable<ILoadAction<AssetBundle>> AllActions
			{
				get
				{
					yield return download;
					foreach (var sub in subActions)
					{
						yield return sub;
					}
				}
			}

			IEnumerable<IAction> Process()
			{
				var begin = UnityEngine.Time.realtimeSinceStartup;

				foreach (var action in AllActions)
				{
					yield return action;
				}

				// Success needs every action to report Success. Otherwise the result is the first
				// non-success result in AllActions order, and the error is the message of the
				// first action that has one, or empty if none does.
				if (AllActions.All(a => a.Result == HttpResult.Success))
				{
					yield return new CoroutineProcessor(RefreshAllMaterialsInBundle(this.Data));

					result = HttpResult.Success;
					error = null;
				}
				else
				{
					result = AllActions.First(a => a.Result != HttpResult.Success).Result;
					var errorAction = AllActions.FirstOrDefault(a => !string.IsNullOrEmpty(a.ErrorMessage));
					error = errorAction == null ? string.Empty : errorAction.ErrorMessage;
				}
				// The handler runs before Time is recorded, so the measured time includes it, such
				// as the disk write in OnLoadedAssetBundle.
				handler(this);

				time = UnityEngine.Time.realtimeSinceStartup - begin;
			}

			IEnumerable<IAction> RefreshAllMaterialsInBundle(AssetBundle assetBundle)
			{
				yield break;
			}
		}

		/// <summary>
		/// Maps bundle file names to download URIs; LoadUriLookupTable fills it and MakeURI
		/// requires it.
		/// </summary>
		[DebugEntity(Caption = "URILookupTable")]
		static Dictionary<string, string> s_uriLookupTable;
		/// <summary>
		/// Keyed by bundle name without extension or variant suffix; an entry lives from the first
		/// load request until its reference count reaches zero or its load fails.
		/// </summary>
		[DebugEntity(Caption = "MemoryCache")]
		static Dictionary<string, AssetBundleCacheInfo> s_memoryCache;
		/// <summary>
		/// Keyed by the manifest's bundle name with the .unity3d extension and any variant suffix.
		/// It stays null until a manifest is parsed, and Initialize reports success by whether it
		/// is non-null.
		/// </summary>
		static Dictionary<string, AssetBundleInfo> s_manifest;
		static List<string> s_variants;
		static string s_baseUri = string.Empty;
		/// <summary>
		/// MakeURI appends its binary form as the r query value, so all URIs in one session share
		/// one value and a later session uses another.
		/// </summary>
		static DateTime s_initTime;

		#region 設定プロパティ
		/// <summary>
		/// AssetBundle の取得先が KiiCloud かどうかを取得設定します.
		/// </summary>
		public static bool IsLoadingFromKiiCloud
		{
			// The getter returns true whatever was set and the setter ignores its value, so
			// MakeURI takes URIs from the lookup table.
			get { return true; }
			set { }
		}
		#endregion //設定プロパティ

		#region 設定メソッド
		/// <summary>
		/// Throws only if a manifest is already loaded; a failed earlier run leaves the manifest
		/// null, so calling again is allowed.
		/// </summary>
		public static IAction<bool> Initialize(AssetBundleSettings settings)
		{
			if (s_manifest != null)
			{
				throw new InvalidOperationException("AssetBundleManager が多重初期化されました.");
			}

			s_initTime = System.DateTime.Now;
			s_memoryCache = new Dictionary<string, AssetBundleCacheInfo>();
			s_variants = new List<string>(settings.Variants ?? new string[0]);

			if (IsLoadingFromKiiCloud)
			{
				// kiicloud
					const string platformName = "cloud_file_android.json";

					// Here the base URI names the lookup-table file; e.g. BaseURI "root" with
					// version 3 gives "root/3/cloud_file_android.json". The slash check avoids a
					// doubled slash.
					if (settings.BaseURI.EndsWith("/"))
					{
						s_baseUri = settings.BaseURI + settings.Version + "/" + platformName;
					}
					else
					{
						s_baseUri = settings.BaseURI + "/" + settings.Version + "/" + platformName;
					}
 			}
			else
			{// あくまで、開発用
					// Here the base URI is a directory prefix that MakeURI appends bundle names
					// to, hence the trailing slash.
					const string platformName = "Android";

					if (settings.BaseURI.EndsWith("/"))
					{
						s_baseUri = settings.BaseURI + settings.Version + "/" + platformName + "/";
					}
					else
					{
						s_baseUri = settings.BaseURI + "/" + settings.Version + "/" + platformName + "/";
					}
	
			}
			var a = new CoroutineProcessor(
				InitializeProcess()
				);

			// The result is true only if InitializeProcess left a parsed manifest; download and
			// parse failures give false instead of throwing.
			return
				new ResultAction<bool>(
					a,
					() => s_manifest != null
					);
		}

		public static string BaseUri
		{
			get { return s_baseUri; }
		}

		public static List<string> Variants
		{
			get { return s_variants; }
		}
		#endregion //設定メソッド


		/// <summary>
		/// アセットバンドルのマニフェスト情報を検索します.
		/// </summary>
		/// <param name="assetBundleName">アセットバンドル名を .unity3d 拡張子付きで指定します.</param>
		/// <returns>アセットバンドルの情報を返します. 見つからない場合は KeyNotFoundException が発生します.</returns>
		public static AssetBundleInfo GetAssetBundleInfo(string assetBundleName)
		{
			string key = assetBundleName;
			return s_manifest[key];
		}

		/// <summary>
		/// アセットバンドルを非同期ロード開始します.
		/// </summary>
		/// <param name="assetBundleName">アセットバンドル名. Mod の場合は Mod 名を含める</param>
		public static ILoadAction<AssetBundle> LoadAssetBundle(string assetBundleName, float timeout = 0f)
		{

			
			// 代替名に変換した上で .unity3d 拡張子に変換します.
			string key = assetBundleName;
			// The cache key stays the plain name while the manifest entry and URI use the variant
			// name; e.g. with variant "hd" and a manifest entry "ui.unity3d.hd", the name "ui"
			// keeps key "ui" but downloads "ui.unity3d.hd".
			assetBundleName = RemapVariantName(assetBundleName + ".unity3d");
			string uri = MakeURI(assetBundleName);

			var action = LoadAssetBundle_i(key, assetBundleName, uri, timeout);
			// Dependencies are requested on every call, even when the bundle came from the cache,
			// so each call also adds a reference to each dependency; UnloadAssetBundle removes one
			// from each.
			LoadDependencies(assetBundleName, action, timeout);
			return action;
		}

		/// <summary>
		/// アセットバンドルをアンロードします.
		/// </summary>
		/// <param name="assetBundleName">アセットバンドル名. Mod の場合は Mod 名を含める</param>
		public static void UnloadAssetBundle(string assetBundleName)
		{
			AssetBundleCacheInfo info = null;
			string key = assetBundleName;

			// Looks up the plain name, then rebuilds the .unity3d name so UnloadDependencies can
			// map it to the variant entry; an unknown name throws rather than being ignored.
			if (s_memoryCache.TryGetValue(assetBundleName, out info))
			{
				assetBundleName = key + ".unity3d";
				UnloadDependencies(assetBundleName);
				UnloadAssetBundle_i(key, info);
			}
			else
			{
				throw new InvalidOperationException(key + " はロードされていないのでアンロードできません.");
			}
		}

		/// <summary>
		/// ロード済みのアセットバンドルから非同期にアセットを取得します.
		/// </summary>
		/// <typeparam name="T">取得するアセットの型</typeparam>
		/// <param name="assetBundleName">アセットバンドル名. Mod の場合は Mod 名を含める</param>
		/// <param name="assetName">アセット名</param>
		public static IAction<T> LoadAsset<T>(string assetBundleName, string assetName) where T : UnityEngine.Object
		{
			AssetBundleCacheInfo info;
			// Only a bundle whose download ended with Success or NotAvailable is accepted; a
			// missing key, a pending download (result None) or any other result throws
			// AssetException.
			if (s_memoryCache.TryGetValue(assetBundleName, out info)
				&& (info.DownloadAction.Result == HttpResult.Success || info.DownloadAction.Result == HttpResult.NotAvailable))
			{
				return new AssetLoader<T>(
					info,
					() => AssetBundleActions.LoadAssetEx<T>(info.DownloadAction.Data, assetName)
				);
			}

			throw new AssetException("アセットバンドル: " + assetBundleName + " はロードされていません.");
		}
		/// <summary>
		/// ロード済みのアセットバンドルから非同期に複数のアセットを取得します.
		/// </summary>
		/// <typeparam name="T">取得するアセットの型</typeparam>
		/// <param name="assetBundleName">アセットバンドル名. Mod の場合は Mod 名を含める</param>
		/// <param name="assetNames">アセット名のコレクション</param>
		public static IAction<T[]> LoadAssets<T>(string assetBundleName, IEnumerable<string> assetNames) where T : UnityEngine.Object
		{
			AssetBundleCacheInfo info;
			// Same acceptance rule as LoadAsset; assetNames is captured and read only when the
			// delegate runs after the download.
			if (s_memoryCache.TryGetValue(assetBundleName, out info)
				&& (info.DownloadAction.Result == HttpResult.Success || info.DownloadAction.Result == HttpResult.NotAvailable))
			{
				return new AssetLoader<T[]>(
					info,
					() => AssetBundleActions.LoadAssetsEx<T>(info.DownloadAction.Data, assetNames)
				);
			}

			throw new AssetException("アセットバンドル: " + assetBundleName + " はロードされていません.");
		}
		/// <summary>
		/// ロード済みのアセットバンドルから非同期に全アセットを取得します.
		/// </summary>
		/// <typeparam name="T">取得するアセットの型</typeparam>
		/// <param name="assetBundleName">アセットバンドル名. Mod の場合は Mod 名を含める</param>
		public static IAction<T[]> LoadAllAssets<T>(string assetBundleName) where T : UnityEngine.Object
		{
			AssetBundleCacheInfo info;
			// Same acceptance rule as LoadAsset.
			if (s_memoryCache.TryGetValue(assetBundleName, out info)
				&& (info.DownloadAction.Result == HttpResult.Success || info.DownloadAction.Result == HttpResult.NotAvailable))
			{
				return new AssetLoader<T[]>(
					info,
					() => AssetBundleActions.LoadAllAssetsEx<T>(info.DownloadAction.Data)
				);
			}

			throw new AssetException("アセットバンドル: " + assetBundleName + " はロードされていません.");
		}

		/// <summary>
		/// キャッシュファイルを全て削除します.
		/// </summary>
		public static void ClearCache()
		{
			// Deletes the disk cache folder with every bundle and hash file in it; bundles held in
			// memory stay loaded, and the next load that misses the memory cache downloads again.
			string cachePath = UnityEngine.Application.temporaryCachePath + "/assetBundles/";
			if (System.IO.Directory.Exists(cachePath))
			{
				System.IO.Directory.Delete(cachePath, true);
			}
		}

		/// <summary>
		/// For a cached key returns the shared action and adds a reference, even while its download
		/// is still running; otherwise starts a new load whose handler writes it to disk or drops
		/// it from the cache.
		/// </summary>
		static ABLoadAction LoadAssetBundle_i(string key, string name, string uri, float timeout)
		{
			AssetBundleCacheInfo info = null;
			if (s_memoryCache.TryGetValue(key, out info))
			{
				info.ReferenceCount += 1;
				return info.DownloadAction;
			}
			var action = LoadAssetBundle_NoMemoryCache(name, uri, timeout, sender => OnLoadedAssetBundle(sender, key));
			// The entry is added before the download completes, so later requests for the same key
			// share this action.
			s_memoryCache.Add(key, new AssetBundleCacheInfo(action));
			return action;
		}

		static ABLoadAction LoadAssetBundle_NoMemoryCache(string name, string uri, float timeout, Action<ABLoadAction> handler)
		{
			AssetBundleInfo info;
			if (!s_manifest.TryGetValue(name, out info))
			{
				throw new KeyNotFoundException("アセットバンドル: " + name + " が見つかりません.");
			}
			string filename =  UnityEngine.Application.temporaryCachePath + "/assetBundles/" + name;
			// File APIs get the platform separator; the file URI turns it back into forward
			// slashes.
			filename = filename.Replace('/', Path.DirectorySeparatorChar);
			if (File.Exists(filename))
			{
				var hashPath = filename + ".hash";
				if (File.Exists(hashPath))
				{
					var hashText = File.ReadAllText(hashPath);
					if (info.Hash == hashText)
					{
						uri = "file://" + filename.Replace(Path.DirectorySeparatorChar, '/');
					}
					else
					{
						File.Delete(filename);
					}
				}
				else
				{
					File.Delete(filename);
				}
			}

			var download = new AssetBundleDownloader(uri, timeout);
			return new ABLoadAction(download, handler);
		}

		static void OnLoadedAssetBundle(ABLoadAction sender, string key)
		{
			// On failure the cache entry is removed only if it still holds this action, so an
			// entry created by a later request for the same key is left in place.
			if (sender.Result != HttpResult.Success)
			{
				AssetBundleCacheInfo cacheInfo;
				if (s_memoryCache.TryGetValue(key, out cacheInfo)
					&& cacheInfo.DownloadAction == sender)
				{
					s_memoryCache.Remove(key);
				}
				return;
			}

			if (sender.Uri.StartsWith("file://"))// リソースファイルから読み込んだ場合はキャッシュに移動しない
			{
				return;
			}
			// The key has no extension, so it is rebuilt and remapped to reach the same manifest
			// entry and file path used for the download.
			var name = RemapVariantName(key + ".unity3d");
			var info = s_manifest[name];

			var filename =  UnityEngine.Application.temporaryCachePath + "/assetBundles/" + name;
			filename = filename.Replace('/', Path.DirectorySeparatorChar);

			var dir = Path.GetDirectoryName(filename);
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}

			// The bytes are written before the hash, so a file whose hash was not updated fails
			// the check on the next load and is deleted.
			File.WriteAllBytes(filename, sender.Bytes);

			var hashName = filename + ".hash";
			File.WriteAllText(hashName, info.Hash.ToString());

		}

		/// <summary>
		/// Removes the entry once references reach zero; the setter's Refresh then releases the
		/// bundle unless an asset load is still running.
		/// </summary>
		static void UnloadAssetBundle_i(string key, AssetBundleCacheInfo info)
		{
			info.ReferenceCount -= 1;
			if (info.ReferenceCount <= 0)
			{
				s_memoryCache.Remove(key);
			}
		}

		/// <summary>
		/// Loads each manifest dependency except the bundle itself through the shared cache and
		/// joins it to the parent action. Dependency names carry the extension and variant suffix,
		/// so both are stripped for the key; e.g. "tex.unity3d.hd" gives key "tex".
		/// </summary>
		static void LoadDependencies(string assetBundleName, ABLoadAction loadAction, float timeout)
		{
			AssetBundleInfo info = s_manifest[assetBundleName];
			var dependencies = info.Dependencies.Where(d => d != assetBundleName);
			if (Utility.IsEmpty(dependencies)) { return; }

			foreach (var name in dependencies)
			{
				var key = RemoveExtension(UnmapVariantName(name));
                var uri = MakeURI(name);
				var action = LoadAssetBundle_i(key, name, uri, timeout);
				loadAction.Join(action);
			}
		}

		/// <summary>
		/// Mirrors LoadDependencies and runs before the parent's own count is lowered, so a throw
		/// here leaves the parent's reference as it was.
		/// </summary>
		static void UnloadDependencies(string assetBundleName)
		{
			var remapedName = RemapVariantName(assetBundleName);

			AssetBundleInfo info = s_manifest[remapedName];
			var dependencies = info.Dependencies.Where(d => d != remapedName);
			if (Utility.IsEmpty(dependencies)) { return; }

			foreach (var name in dependencies)
			{
				var key = RemoveExtension(UnmapVariantName(name));
				AssetBundleCacheInfo cacheInfo = null;
				if (s_memoryCache.TryGetValue(key, out cacheInfo))
				{
					UnloadAssetBundle_i(key, cacheInfo);
				}
				else
				{
					throw new InvalidOperationException(key + " はロードされていないのでアンロードできません.");
				}
			}
		}

		/// <summary>
		/// Returns the first manifest name equal to the name plus "." plus a configured variant in
		/// lowercase, found by scanning manifest entries and, for each, the variants in order.
		/// Without a match, e.g. with no variants, the name comes back unchanged.
		/// </summary>
		static string RemapVariantName(string name)
		{
			var nameDot = name + ".";
			var variantAssetBundles = s_manifest.Values.Where(ab => ab.HasVariant && ab.Name.StartsWith(nameDot));
			foreach (var ab in variantAssetBundles)
			{
				foreach (var v in s_variants)
				{
					var tmp = nameDot + v.ToLower();
					if (ab.Name.Equals(tmp))
					{
						return ab.Name;
					}
				}
			}

			return name;
		}

		/// <summary>
		/// Drops the last dot-separated part only from names the manifest marks as variant bundles;
		/// every other name is returned as given.
		/// </summary>
		static string UnmapVariantName(string name)
		{
			var ab = s_manifest.Values.SingleOrDefault(t => t.HasVariant && t.Name == name);
			if (ab == null)
			{
				return name;
			}

			var index = ab.Name.LastIndexOf('.');
			if (index < 0)
			{
				return name;
			}

			return ab.Name.Substring(0, index);
		}

		/// <summary>
		/// With the lookup table the URI is the table's entry for the name, so a name missing from
		/// it throws KeyNotFoundException; in both branches the init-time query value is appended.
		/// </summary>
		static string MakeURI(string assetBundleName)
		{
			bool isMe = IsLoadingFromKiiCloud;
			if (isMe)
			{
				if (s_uriLookupTable == null)
				{ throw new InvalidOperationException("URIルックアップテーブルがロードされていません."); }

				return s_uriLookupTable[assetBundleName] + "?r=" + s_initTime.ToBinary().ToString();

			}
			return s_baseUri + assetBundleName + "?r=" + s_initTime.ToBinary().ToString();
		}

		static IEnumerable<IAction> InitializeProcess()
		{
			// Cleared first so that any failure below leaves the manifest null; a missing lookup
			// table stops before the manifest request.
			s_manifest = null;

			if (IsLoadingFromKiiCloud)
			{
				yield return new CoroutineProcessor(LoadUriLookupTable());
				if (s_uriLookupTable == null)
				{
					yield break;
				}
			}

			// The manifest's own URI also comes from the lookup table, so the table must hold a
			// manifest.json entry.
			var uri = MakeURI("manifest.json");
			var downloadManifest = new HttpTextRequest(uri, 60f);
			yield return downloadManifest;


			// Known failure results end quietly with the manifest still null; a result not listed
			// here throws.
			switch (downloadManifest.Result)
			{
				case HttpResult.Success:
					break;

				case HttpResult.NotAvailable:
					yield break;

				case HttpResult.TimedOut:
					yield break;

				case HttpResult.Error:
					yield break;

				case HttpResult.Canceled:
					yield break;

				default:
					throw new InvalidOperationException(downloadManifest.Uri + ": 未知の結果です. (" + downloadManifest.Result + ")");
			}

			try
			{
				var manifest = JsonMapper.ToObject<AssetBundleManifest>(downloadManifest.Text);
				s_manifest = new Dictionary<string, AssetBundleInfo>();
				foreach (var bundle in manifest.AssetBundles)
				{
					s_manifest.Add(bundle.Name, bundle);
				}
			}
			catch (Exception ex)
			{
				// A parse failure is logged rather than rethrown.
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Fetches the JSON object at the base URI and parses it into a name-to-URI dictionary; on
		/// any failure the table stays null, which InitializeProcess checks.
		/// </summary>
		public static IEnumerable<IAction> LoadUriLookupTable()
		{
			s_uriLookupTable = null;

			var downloadLUT = new HttpTextRequest(s_baseUri, 60f);
			yield return downloadLUT;


			switch (downloadLUT.Result)
			{
				case HttpResult.Success:
					break;

				case HttpResult.NotAvailable:
					yield break;

				case HttpResult.TimedOut:
					yield break;

				case HttpResult.Error:
					yield break;

				case HttpResult.Canceled:
					yield break;

				default:
					throw new InvalidOperationException(downloadLUT.Uri + ": 未知の結果です. (" + downloadLUT.Result + ")");
			}

			try
			{
				s_uriLookupTable = JsonMapper.ToObject<Dictionary<string, string>>(downloadLUT.Text);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Keeps the part after the last '/' and drops its last extension; e.g.
		/// "Assets/ui/icon.png" gives "icon".
		/// </summary>
		public static string GetAssetNameByAssetPath(string path)
		{
			var decorated = path;
			var index = decorated.LastIndexOf('/');
			if (index >= 0)
			{
				decorated = decorated.Substring(index + 1);
			}
			decorated = RemoveExtension(decorated);

			return decorated;
		}

		/// <summary>
		/// Cuts at the last dot, so only one extension goes: "a.unity3d.hd" gives "a.unity3d", and
		/// a name without a dot is returned unchanged. A dot in a folder name is cut as well.
		/// </summary>
		public static string RemoveExtension(string path)
		{
			var index = path.LastIndexOf('.');
			if (index >= 0)
			{
				path = path.Substring(0, index);
			}

			return path;
		}
	}



}
