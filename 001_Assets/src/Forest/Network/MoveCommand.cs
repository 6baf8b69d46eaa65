/*
 * Requests a data-transfer ID from the server's Move function with no arguments and, on success,
 * stores the movingID it returns. That kind of ID is what RestoreCommand takes as its argument.
 */
using System;
using System.Text;
using JsonOrg;

namespace Forest {
    /// <summary>
    /// データ引継ぎ処理呼び出しコマンド
    /// </summary>
    public class MoveCommand : ExecuteServerCodeCommand {

        private string movingID;

        public MoveCommand() : base("Move", new JsonObject()) {
        }

        public string MovingID {
            get { 
                return this.movingID;
            }
        }

        protected override void OnFinished() {
            if(this.ResultCode != NetworkResult.Success) {
                return;
            }

            if(this.ReturnValues == null) {
                throw new InvalidOperationException("返却データを取得できません.");
            }

            // Stays null if the call failed.
            this.movingID = this.ReturnValues.GetString("movingID");
        }
    }
}
