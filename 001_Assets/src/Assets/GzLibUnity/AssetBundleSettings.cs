/*
 * Carries the base URI, version and variant names that AssetBundleManager.Initialize uses to build
 * URIs and pick variant bundles.
 */
using UnityEngine;

namespace Priratix
{
	public class AssetBundleSettings
	{
		public AssetBundleSettings()
 		{
		}

		public AssetBundleSettings(string baseUri, int version, string[] variants)
		{
			this.BaseURI = baseUri;
			this.Version = version;
			this.Variants = variants;
		}

		public string BaseURI { get; set; }
		public int Version { get; set; }
		public string[] Variants { get; set; }
	}
}
