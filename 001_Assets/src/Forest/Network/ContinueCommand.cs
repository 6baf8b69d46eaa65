/*
 * Asks the server to extend the time limit, sending an empty argument object, then on success
 * reads how many continues the server now counts.
 */
using System;
using JsonOrg;

namespace Forest {
    /// <summary>
    /// 制限時間の延長を行うコマンドクラスです.
    /// </summary>
    public class ContinueCommand : ExecuteServerCodeCommand {

        private int continueCount;

        public ContinueCommand() : base("Continue", new JsonObject()) {
        }

        public int ContinueCount {
            get { return continueCount; }
        }

        protected override void OnFinished() {
            if(this.ResultCode != NetworkResult.Success) {
                return;
            }

            if(this.ReturnValues == null) {
                throw new InvalidOperationException("返却データを取得できません.");
            }

            // Left at 0 when the call did not succeed, because OnFinished returns before this
            // line.
            this.continueCount = this.ReturnValues.GetInt("continueCount");
        }
    }
}
