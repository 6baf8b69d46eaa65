/*
 * Describes one music track as an asset bundle holding an optional intro clip and a loop clip, and
 * adds an extension that loads both from the bundle and registers them with the sound manager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Priratix;

namespace Forest
{
	public class BGMProperty {
		public string symbol { get; set; }
		public string assetBundle { get; set; }
		public string introAsset { get; set; }
		public string loopAsset { get; set; }
		public float  volume { get; set; }
		public override string ToString() {
			return GetType().Name + ": " + symbol;
		}
	}

	public static class BGMPropertyExtension {
		/// <summary>
		/// Only wraps the load sequence in a CoroutineProcessor and hands it back as an IAction.
		/// </summary>
		public static IAction LoadWithAppend(this BGMProperty self, Priratix.Scene owner) {
			return new CoroutineProcessor(LoadWithAppendProcess(self, owner));
		}

		/// <summary>
		/// Loads the intro first, and only when introAsset is non-empty, so introClip stays null
		/// for loop-only tracks. It then loads the loop and appends both under symbol with the
		/// configured volume.
		/// </summary>
		static IEnumerable<IAction> LoadWithAppendProcess(BGMProperty self, Priratix.Scene owner) {
			AudioClip introClip = null;
			if (!string.IsNullOrEmpty(self.introAsset)) {
				var introLoad = owner.LoadAsset<AudioClip>(self.assetBundle, self.introAsset);
				yield return introLoad;
				introClip = introLoad.Result;
			}
			var loopLoad = owner.LoadAsset<AudioClip>(self.assetBundle, self.loopAsset);
			yield return loopLoad;
			SoundManager.Instance.AppendBGMAudio(owner, self.symbol, introClip, loopLoad.Result, self.volume);
		}
	}
}
