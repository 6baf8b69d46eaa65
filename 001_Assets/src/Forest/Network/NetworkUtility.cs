/*
 * Network helpers: a display name built from the device model and OS version, a mapping from Kii
 * exception types to NetworkResult codes, and null-tolerant getters for JsonObject fields.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Kii = KiiCorp.Cloud.Storage.Kii;
using JsonOrg;

namespace Forest {
	public static class NetworkUtility {

		public static string GetUserDisplayName() {
            var str = SystemInfo.deviceModel;
            // The lazy group captures the text after the first occurrence of OS and a space, up to
            // the next space.
            var reg = new Regex("OS (.+?) ");           // iOS 14.5 みたいなのを検出する
            var os = SystemInfo.operatingSystem;
            // For example, iOS 14.5 becomes iOS 14.5 with a trailing space, so the match finds its
            // closing space and captures 14.5, and the name reads as the model followed by (14.5).
            // Without a match, the model is returned alone.
            os += " ";                                  // イテレーション終了を伝える
            var m = reg.Match(os);
            if(m.Success){
                str += "(" + m.Groups[1].Value + ")";   // OS を括弧書きするのでいいかな
            }
			return str;
		}

        public static NetworkResult KiiExceptionToNetworkResult(Exception ex) {
            // No exception means Success, which lets LoginCommand report success until an error is
            // set.
            if(ex == null) {
                return NetworkResult.Success;
            }
            if(ex is KiiCorp.Cloud.Storage.NetworkException) {
                return NetworkResult.NetworkError;
            }
            if(ex is KiiCorp.Cloud.Storage.BadRequestException) {
                return NetworkResult.InvalidRequest;
            }
            if(ex is KiiCorp.Cloud.Storage.IllegalKiiBaseObjectFormatException) {
                return NetworkResult.UserNotFound;
            }
            if(ex is KiiCorp.Cloud.Storage.UnauthorizedException) {
                return NetworkResult.UserNotFound;
            }
            if(ex is KiiCorp.Cloud.Storage.ForbiddenException) {
                return NetworkResult.InvalidRequest;
            }
            if(ex is KiiCorp.Cloud.Storage.NotFoundException) {
                return NetworkResult.UserNotFound;
            }
            if(ex is KiiCorp.Cloud.Storage.ConflictException) {
                return NetworkResult.InvalidRequest;
            }
            // Any exception type not listed above maps to InvalidRequest.
            return NetworkResult.InvalidRequest;
        }

        /// <summary>
		/// Nullableに対応した JsonObject.GetJsonObject です.
		/// </summary>
		/// <param name="self"></param>
		/// <returns></returns>
		public static JsonObject GetJsonObject_Nullable(this JsonObject self, string name) {
			// When IsNull reports the field, this returns null instead of calling GetJsonObject.
			// ParseResult uses it for the optional userData and returnValues.
			if(self.IsNull(name)) {
				return null;
			}
			return self.GetJsonObject(name);
		}

		/// <summary>
		/// Nullableに対応した JsonObject.GetJsonArray です.
		/// </summary>
		/// <param name="self"></param>
		/// <returns></returns>
		public static JsonArray GetJsonArray_Nullable(this JsonObject self, string name) {
			if(self.IsNull(name)) {
				return null;
			}
			return self.GetJsonArray(name);
		}

		/// <summary>
		/// Nullableに対応した JsonObject.GetString です.
		/// </summary>
		/// <param name="self"></param>
		/// <returns></returns>
		public static string GetString_Nullable(this JsonObject self, string name) {
			if(self.IsNull(name)) {
				return null;
			}
			return self.GetString(name);
		}
	}
}
