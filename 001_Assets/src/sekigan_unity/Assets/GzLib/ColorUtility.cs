using UnityEngine;
using System;
using System.Globalization;

namespace Priratix
{
    /// <summary>
    /// 色の関数群.
    /// </summary>
    public static class ColorUtility {
        /// <summary>
        /// "RRGGBB" または "RRGGBBAA" 形式の 16 進文字列を色にする.
        /// </summary>
        public static Color ParseHexString(string hex) {
            if (hex == null || (hex.Length != 6 && hex.Length != 8)) {
                throw new FormatException(hex + " は色コードとして不正です.");
            }
            var value = uint.Parse(hex, NumberStyles.HexNumber);
            if (hex.Length == 6) {
                value = (value << 8) | 0xff;
            }
            return new Color(
                ((value >> 24) & 0xff) / 255f,
                ((value >> 16) & 0xff) / 255f,
                ((value >> 8) & 0xff) / 255f,
                (value & 0xff) / 255f);
        }
    }
}
