/*
 * Calls the server's Refresh function with no arguments and reads nothing beyond the common
 * response fields.
 */
using KiiCorp.Cloud.Storage;
using JsonOrg;

namespace Forest {
    /// <summary>
    /// ログイン処理を行うコマンドクラスです.
    /// </summary>
    public class RefreshCommand : ExecuteServerCodeCommand {

        public RefreshCommand()
            : base("Refresh", new JsonObject()) {
        }
    }
}
