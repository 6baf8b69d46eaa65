/*
 * Converts between level and total experience using a 101-entry table, indexed by level and built
 * lazily from the experience property sheet. CalcLevel finds a level by binary search over
 * CalcNeadedExp.
 */
using UnityEngine;

namespace Forest {
	/// <summary>
	/// レベルを算出する計算機のようなもの
	/// 華麗な処理ではなく力技だけど速そうなのを採用
	/// 計算自体は使用率が低い（レベルアップ時など）ので
	/// 少しの速度低下も許してほしい
	/// </summary>
	public static class LevelCalculator {
		static private int[] expTableCache;

		static LevelCalculator() {
		}

		/// <summary>指定したレベルから必要な総経験値数を取得する</summary>
		/// <param name="level">計算したいレベル なお１レベルは０EXPから始まる</param>
		/// <returns>レベル分のExp、１レベルは０ 不正な値には-1を返却</returns>
		static public int CalcNeadedExp(int level) {

			// テーブルの作成 初回のみ
			if(expTableCache == null)
				expTableCache = MakeExpTableCache();

			// Levels 1 and below need 0, and levels at or above the table length of 101 return -1.
			if (level <= 1)
				return 0;

			if (expTableCache.Length <= level)
				return -1;

			// テーブルはレベルをそのまま添字として使用
			return expTableCache[level];
		}

		/// <summary>経験値からレベルを取得する</summary>
		/// <remarks>計算方法について
		/// 二分探索で経験値テーブルからレベルを求めます。
		/// </remarks>
		/// <param name="exp">経験値</param>
		/// <returns>経験値分の指定レベル 0経験値以下は1、100レベル分以上の場合は100を返却</returns>
		static public int CalcLevel(int exp) {
			var min = 1;
			var max = 100; // 指定上限

			if (exp <= 0)
				return 1;
		
			if (LevelCalculator.CalcNeadedExp(max) <= exp)
				return 100;

			// 二分探索
			while (min + 1 < max) {
				var middle = (min + max) / 2;
				var middle_exp = LevelCalculator.CalcNeadedExp(middle);

				if (exp == middle_exp)
					return middle;

				if (exp > middle_exp)
					min = middle;
				else
					max = middle;
			}

			return min;
		}

		// 経験値テーブルキャッシュの作成
		private static int[] MakeExpTableCache() {
			var expList = PropertyManager.Instance.ExpPropertySheet.Records;
			var ret = new int[101];

			ret[0] = 0;
			for (int i = 1; i <= 100; ++i) {
				// Record i supplies level i, and slot 0 stays 0.
				ret[i] = expList[i].exp;
			}

			return ret;
		}
	}
}
