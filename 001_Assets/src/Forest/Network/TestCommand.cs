/*
 * Calls any server function by name with empty parameters, reading only the common response
 * fields.
 */
using JsonOrg;

namespace Forest {
    public class TestCommand : ExecuteServerCodeCommand {

        public TestCommand(string functionName) :base(functionName, new JsonObject()) {
        }
    }
}
