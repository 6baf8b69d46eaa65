/*
 * Loads a level's layout table asynchronously. Read returns an action whose result is filled by a
 * coroutine. The coroutine loads the asset bundle named after the level, reads its "level" text
 * asset and parses that into an int-keyed sheet of LevelData.
 */
using System;
using System.Collections.Generic;
using Priratix;
using UnityEngine;

namespace Forest
{
	/// <summary>
	/// レベルデータのローダー.
	/// </summary>
	public static class LevelDataReader
	{
		/// <summary>
		/// 指定シーンにてレベルデータを読み込む.
		/// </summary>
		/// <param name="ownerScene">指定シーン</param>
		/// <param name="level">レベル</param>
		/// <returns>レベルデータのアクション.処理の完了を確認できる</returns>
		public static IAction<PropertySheet<int, LevelData>> Read(SceneBase ownerScene, string level)
		{
			PropertySheet<int, LevelData> levelData = null;

			if (string.IsNullOrEmpty(level)) { throw new ArgumentException("level"); }

			var core = new CoroutineProcessor(ReadProcess(ownerScene, level, lv => levelData = lv), null, true);
			// The result lambda reads the captured variable, so it stays null until the
			// coroutine's listener runs.
			return new ResultAction<PropertySheet<int, LevelData>>(core, () => levelData);
		}

		static IEnumerable<IAction> ReadProcess(SceneBase ownerScene, string level, Action<PropertySheet<int, LevelData>> listener)
		{
			// レベルデータの読み込み
			string assetBundleName = ("levels/" + level).ToLower();

			yield return ownerScene.LoadAssetBundlesWithInfiniteRetry(new string[] { assetBundleName });

			var load = ownerScene.LoadAsset<TextAsset>(assetBundleName, "level");
			yield return load;

			string data = load.Result.text;
			var rawData = PropertySheetReader.Read<int, LevelData>(level, data);

			listener(rawData);

		}
	}
}
