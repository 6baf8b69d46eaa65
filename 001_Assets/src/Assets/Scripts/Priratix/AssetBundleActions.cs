/*
 * Wraps AssetBundle loading in actions that finish later and then give a result. A single load
 * polls an async request. A multi-path load runs a coroutine of Until steps that fills a pre-sized
 * array in order. Loading all assets runs synchronously inside a one-step coroutine, and the list
 * is copied to an array when the result is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Priratix {
	/// <summary>
	/// AssetBundle 関連のアクションメソッドを拡張する.
	/// </summary>
	public static class AssetBundleActions {
		/// <summary>
		/// The request starts at call time, not when the action first runs; a name with no matching
		/// asset yields null.
		/// </summary>
		public static IAction<T> LoadAssetEx<T>(this AssetBundle self, string path) where T : UnityEngine.Object {
			AssetBundleRequest req = self.LoadAssetAsync<T>( path );
			return new ResultAction<T>(
				new Until( () => req.isDone ),
				() => GetAsset<T>( req, path ) );
		}

		public static IAction<T[]> LoadAssetsEx<T>(this AssetBundle self, IEnumerable<string> paths) where T : UnityEngine.Object {
			// paths is enumerated here for the size and again by the coroutine, so it must give
			// the same items both times.
			T[] result = new T[paths.Count()];
			return new ResultAction<T[]>(
				new CoroutineProcessor( LoadAssets_Process( self, paths, result ), null, true ),
				() => result );
		}

		public static IAction<T[]> LoadAllAssetsEx<T>(this AssetBundle self) where T : UnityEngine.Object {
			List<T> result = new List<T>();
			return new ResultAction<T[]>(
				new CoroutineProcessor( LoadAllAssets_Process( self, result ), null, true ),
				() => result.ToArray() );
		}

		static T GetAsset<T>(AssetBundleRequest req, string path) where T : UnityEngine.Object {
			UnityEngine.Object asset = req.asset;
			return (T)asset;
		}

		static IEnumerable<IAction> LoadAssets_Process<T>(AssetBundle bundle, IEnumerable<string> names, T[] result) where T : UnityEngine.Object {
			int index = 0;
			foreach( string name in names ) {
				var req = bundle.LoadAssetAsync<T>( name );
				yield return new Until( () => req.isDone );

				var asset = GetAsset<T>( req, name );
				// result[i] holds the asset for the i-th path.
				result[index] = asset;
				index++;
			}
		}

		static IEnumerable<IAction> LoadAllAssets_Process<T>(AssetBundle bundle, List<T> list) where T : UnityEngine.Object {
			// The load is synchronous; Nop only gives the coroutine one step to yield.
			list.AddRange( bundle.LoadAllAssets<T>() );
			yield return Nop.Instance;
		}
	}
}
