/*
 * Starts a quest on the server. The constructor packs the party unit IDs, quest symbol, difficulty
 * and two boost flags into the short-keyed argument object that the base class sends at once.
 * After a successful call, OnFinished reads captureIndex back.
 */
using System;
using System.Collections.Generic;
using JsonOrg;

namespace Forest {
    /// <summary>
    /// クエストの開始コマンドクラスです.
    /// </summary>
    public class BeginQuestCommand : ExecuteServerCodeCommand {
        private int captureIndex;

        public BeginQuestCommand(IEnumerable<string> partyMembers, QuestProperty questProp,
            Difficulty difficulty, bool expBoost, bool apHeal, bool force = false)
            : base("BeginQuest", MakeArguments(partyMembers, questProp, difficulty, expBoost, apHeal, force))
        {}

        public int CaptureIndex {
            get { return captureIndex; }
        }

        private static JsonObject MakeArguments(IEnumerable<string> partyMembers, QuestProperty questProp,
            Difficulty difficulty, bool expBoost, bool apHeal, bool force)
        {
            var jarMembers = new JsonArray();
            // Members go into the array in enumeration order, and an empty sequence sends an empty
            // array.
            foreach( string unitID in partyMembers){
                jarMembers.Put(unitID);
            }

            var json = new JsonObject();
            json.Put("p", jarMembers);
            json.Put("l", questProp.symbol);
            // Difficulty is sent as its underlying integer, not its name.
            json.Put("d", (int)difficulty);
            json.Put("e", expBoost);
            json.Put("a", apHeal);
            json.Put("f", force);

            return json;
        }

        protected override void OnFinished() {
            if(this.ResultCode != NetworkResult.Success) {
                return;
            }

            if(this.ReturnValues == null) {
                throw new InvalidOperationException("返却データを取得できません.");
            }

            // This line is reached only on success, so captureIndex stays 0 when the call failed.
            this.captureIndex = this.ReturnValues.GetInt("captureIndex");
        }
    }
}
