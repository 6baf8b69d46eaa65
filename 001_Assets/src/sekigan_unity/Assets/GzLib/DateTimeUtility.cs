using System;

namespace Priratix
{
    /// <summary>
    /// 日時の関数群.
    /// </summary>
    public static class DateTimeUtility {
        /// <summary>UNIX 時刻の起点.</summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// ミリ秒単位の UNIX 時刻から端末の地方時を作る. null なら null.
        /// </summary>
        public static DateTime? CreateFromNullableMillisecondUnixTimestamp(this long? milliseconds) {
            if (milliseconds == null) {
                return null;
            }
            return milliseconds.Value.CreateFromMillisecondUnixTimestamp();
        }

        /// <summary>
        /// ミリ秒単位の UNIX 時刻から端末の地方時を作る.
        /// </summary>
        public static DateTime CreateFromMillisecondUnixTimestamp(this long milliseconds) {
            return UnixEpoch.AddMilliseconds(milliseconds).ToLocalTime();
        }

        /// <summary>
        /// 暦の上で other から self まで何日あるかを返す.
        /// </summary>
        public static int CountDaySpan(this DateTime self, DateTime other) {
            return (self.Date - other.Date).Days;
        }
    }
}
