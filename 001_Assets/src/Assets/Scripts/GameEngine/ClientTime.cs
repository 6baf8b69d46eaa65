/*
 * Provides a clock that follows the device clock, or, once SourceTime is set, that value advanced
 * by the device time elapsed since it was set.
 */
using UnityEngine;
using System;

namespace Forest
{
    /// <summary>
    /// 端末時刻を参照するクラス
    /// </summary>
    public static class ClientTime
    {
        private static DateTime? sourceTime = null;

        private static DateTime sourceTimeSettingTime = DateTime.Now;

        public static DateTime? SourceTime
        {
            get { return sourceTime; }
            set
            {
                sourceTimeSettingTime = DateTime.Now;
                sourceTime = value;
            }
        }

        /// <summary>
        /// 現在時刻を取得します。
        /// </summary>
        public static DateTime Now
        {
            get
            {
                if (sourceTime == null)
                    return DateTime.Now; //device time

                // Elapsed device time since SourceTime was assigned: if it was set to T and the
                // device clock has since moved five minutes, Now returns T plus five minutes.
                TimeSpan diff = DateTime.Now - sourceTimeSettingTime;
                return ((DateTime)sourceTime) + diff;
            }
        }
    }
}
