/*
 * Holds one asset bundle's name, variant flag, hash, CRC, dependency names and asset names.
 */
using System.Collections.Generic;

namespace Priratix {
	public class AssetBundleInfo {
		public string				Name		{ get; set; }
		public bool					HasVariant	{ get; set; }
		public string				Hash		{ get; set; }
		public uint					Crc			{ get; set; }
		public List<string>			Dependencies{ get; set; }
		public List<string>			Assets		{ get; set; }

		/// <summary>
		/// The lists start empty rather than null, so callers can add to them at once.
		/// </summary>
		public AssetBundleInfo() {
			this.Name			= null;
			this.HasVariant		= false;
			this.Hash			= null;
			this.Crc			= 0;
			this.Dependencies	= new List<string>();
			this.Assets			= new List<string>();
		}
	}
}
