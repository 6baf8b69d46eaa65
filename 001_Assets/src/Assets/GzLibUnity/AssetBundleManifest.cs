/*
 * Holds the parsed manifest.json: a version number and the list of bundle entries that
 * AssetBundleManager indexes by name during initialization.
 */
using System.Collections.Generic;

namespace Priratix
{
	public class AssetBundleManifest
	{
		public AssetBundleManifest()
		{
		}

		public AssetBundleManifest(int version, IEnumerable<AssetBundleInfo> assetBundles)
		{
			this.Version = version;
			this.AssetBundles = new List<AssetBundleInfo>(assetBundles);
		}

		public int Version
		{
			get; set;
		}

		public List<AssetBundleInfo> AssetBundles
		{
			get; set;
		}
	}
}
