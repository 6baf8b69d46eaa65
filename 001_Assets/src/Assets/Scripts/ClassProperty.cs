using UnityEngine;
using Priratix;

namespace Forest
{
	public class ClassProperty
	{
		public string symbol { get; set; }
		public string name { get; set; }
		/// <summary>
		/// Gets the color of the plate.
		/// </summary>
		/// <value>The color of the plate.</value>
		Color? plateColorCache = null;
		/// <summary>
		/// Parsed once from plateColor and then cached. The setter replaces the cache, so
		/// plateColor is not read after that.
		/// </summary>
		public Color PlateColor
		{
			get {
				if (plateColorCache == null) {
					// Drops the first character before parsing, so plateColor must have a
					// one-character prefix. A null or empty value throws here.
					string hexString = plateColor.Substring(1);
					plateColorCache = Priratix.ColorUtility.ParseHexString(hexString);
				}
				return plateColorCache.Value;
			}
			set {
				plateColorCache = value;
			}
		}
		string plateColor { get; set; }

		public override string ToString()
		{
			return GetType().Name + ": " + symbol;
		}
	}
}
