/*
 * Creates a user through the server's Create function with no arguments. On success it keeps the
 * session ID that the server assigned, readable through AssignedSessionID.
 */
using System;
using System.Text;
using JsonOrg;

namespace Forest {
    /// <summary>
    /// ユーザー作成コマンドクラスです.
    /// 通常のログインは RefreshCommand で行います.
    /// </summary>
    public class CreateCommand : ExecuteServerCodeCommand {

        private string sessionID;

        public CreateCommand()
            : base("Create", new JsonObject())
        {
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

            // The ID is only kept on this command; nothing here writes it to the static
            // ExecuteServerCodeCommand.SessionID.
            this.sessionID = this.ReturnValues.GetString("sessionID");
        }
    }
}
