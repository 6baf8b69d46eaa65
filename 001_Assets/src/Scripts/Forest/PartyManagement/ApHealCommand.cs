/*
 * Passes the name "ApHeal" and an empty JSON object to its base command.
 */
using JsonOrg;

namespace Forest
{
	/// <summary>
	/// AP自動回復命令.
	/// </summary>
	public class ApHealCommand : ExecuteServerCodeCommand
	{
		public ApHealCommand() : base("ApHeal", new JsonObject()) { }
	}
}
