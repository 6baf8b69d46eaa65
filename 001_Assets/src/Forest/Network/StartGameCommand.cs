/*
 * Calls the server function named Login, not StartGame, with no arguments. On success it reads
 * both the login bonus and a newly assigned session ID.
 */
using System;
using System.Text;
using JsonOrg;

namespace Forest {
    /// <summary>
    /// ゲーム開始時のログインを行うコマンドクラスです.
    /// </summary>
    public class StartGameCommand : ExecuteServerCodeCommand {

        private int loginBonus;
        private string sessionID;

        public StartGameCommand() : base("Login", new JsonObject()) {
        }

        public int GainLoginBonus {
            get { return this.loginBonus; }
        }

        public string AssignedSessionID {
            get { return this.sessionID; }
        }

        protected override void OnFinished() {
            if(this.ResultCode != NetworkResult.Success) {
                return;
            }

            if(this.ReturnValues == null) {
                throw new InvalidOperationException("返却データを取得できません.");
            }

            this.loginBonus = this.ReturnValues.GetInt("loginBonus");
            // The session ID is only kept on this command; it is not written to the shared static
            // SessionID here.
            this.sessionID = this.ReturnValues.GetString("sessionID");
        }
    }
}
