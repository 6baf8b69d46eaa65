/*
 * Reports whether a terrain kind accepts a trap: Plain, Road, Ice and Barrier return true, and
 * every other TerrainKind returns false.
 */
using UnityEngine;


namespace Forest
{
    /// <summary>
    /// TerrainKindの拡張メソッド
    /// </summary>
	public static class TerrainExtension
    {
        /// <summary>
        /// トラップを設置可能な地形か判定する
        /// </summary>
        /// <param name="terrain"></param>
        /// <returns></returns>
        public static bool IsTrapBuildable(this TerrainKind terrain)
        {
            return (terrain == TerrainKind.Plain || terrain == TerrainKind.Road || terrain == TerrainKind.Ice || terrain == TerrainKind.Barrier);
        }
    }
}
