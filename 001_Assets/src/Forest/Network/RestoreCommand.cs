/*
 * Sends a movingID to the server's Restore function under key m and, on success, keeps the token
 * the server returns, exposed as AccessToken.
 */
using System;
using System.Text;
using JsonOrg;

namespace Forest {
    /// <summary>
    /// データ引継ぎ処理呼び出しコマンド
    /// </summary>
    public class RestoreCommand : ExecuteServerCodeCommand {

        private string token;

        public RestoreCommand(string movingID) :base("Restore", MakeArguments(movingID)) {
        }

        public string AccessToken {
            get { 
                return this.token;
            }
        }

        private static JsonObject MakeArguments(string movingID) {
            var args = new JsonObject();
            args.Put("m", movingID);
            return args;
        }

        protected override void OnFinished() {
            if(this.ResultCode != NetworkResult.Success) {
                return;
            }

            if(this.ReturnValues == null) {
                throw new InvalidOperationException("返却データを取得できません.");
            }

            // Stays null if the call failed or if OnFinished threw because return values were
            // missing.
            this.token = ReturnValues.GetString("token");
        }
    }
}
