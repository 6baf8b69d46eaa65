/*
 * Calls the server's GetItem function with no arguments and, on success, keeps the login bonus
 * value it returns, exposed as GainLoginBonus.
 */
using System;
using JsonOrg;

namespace Forest {
    /// <summary>
    /// アイテム取得を行うコマンドクラスです.
    /// </summary>
    public class GetItemCommand : ExecuteServerCodeCommand {

        private int loginBonus;

        public GetItemCommand() : base("GetItem", new JsonObject()) {
        }

        public int GainLoginBonus {
            get { return this.loginBonus; }
        }

        protected override void OnFinished() {
            if(this.ResultCode != NetworkResult.Success) {
                return;
            }

            if(this.ReturnValues == null) {
                throw new InvalidOperationException("返却データを取得できません.");
            }

            // Stays 0 if the call failed, since OnFinished returns before this line.
            this.loginBonus = this.ReturnValues.GetInt("loginBonus");
        }
    }
}
