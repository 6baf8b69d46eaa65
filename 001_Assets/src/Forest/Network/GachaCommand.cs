/*
 * Runs a gacha draw on the server by its symbol. On success OnFinished stores the short names of
 * the units drawn, and UnitSymbols maps them to full unit symbols through the unit property sheet.
 */
using System.Collections.Generic;
using System.Linq;
using JsonOrg;

namespace Forest {
    /// <summary>
    /// ガチャ実行コマンドクラスです.
    /// </summary>
    public class GachaCommand : ExecuteServerCodeCommand {
        private string[] unitSymbols;

        public GachaCommand(GachaProperty gachaProp) : base("Gacha", MakeArguments(gachaProp)) {
        }

        public IEnumerable<string> UnitSymbols {
            get {
                var unitPropSheet = PropertyManager.Instance.UnitPropertySheet;
                // The mapping is lazy: FindByShortName runs each time the sequence is enumerated,
                // not when the command finishes.
                return this.unitSymbols.Select(
                    sn => unitPropSheet.FindByShortName(sn).symbol);
            }
        }

        protected override void OnFinished() {
            if(this.ResultCode != NetworkResult.Success) {
                return;
            }

            var jarUnits = this.ReturnValues.GetJsonArray("units");
            int n = jarUnits.Length();
            this.unitSymbols = new string[n];
            // Array order follows the server's units array, and n is 0 when the array is empty.
            for(int i = 0; i < n; ++i) {
                // ここで得られるのは省略形
                this.unitSymbols[i] = (string)jarUnits.Get(i);
            }
        }

        private static JsonObject MakeArguments(GachaProperty gachaProp) {
            var args = new JsonObject();
            args.Put("g", gachaProp.symbol);
            return args;
        }
    }
}
