/*
 * Reports the end of a quest to the server under short keys: the quest symbol, difficulty and game
 * result as integers, a star mask, and the IDs of units that died. The call reads no
 * command-specific return values.
 */
using System.Collections.Generic;
using JsonOrg;

namespace Forest {
    /// <summary>
    /// クエスト終了コマンドクラスです.
    /// </summary>
    public class EndQuestCommand : ExecuteServerCodeCommand {

        public EndQuestCommand(QuestProperty questProp, Difficulty difficulty, GameResult result, int starMask, 
            IEnumerable<string> deadMembers)
            : base("EndQuest", MakeArguments(questProp, difficulty, result, starMask, deadMembers))
        {
        }

        private static JsonObject MakeArguments(QuestProperty questProp, Difficulty difficulty, GameResult result,
            int starMask, IEnumerable<string> deadMembers)
        {
            var jarDead = new JsonArray();
            foreach( var unitID in deadMembers) {
                jarDead.Put(unitID);
            }

            var args = new JsonObject();
            args.Put("l", questProp.symbol);
            args.Put("d", (int)difficulty);
            args.Put("g", (int)result);
            // starMask is passed through unchanged as a plain integer.
            args.Put("s", starMask);
            args.Put("p", jarDead);

            return args;
        }
    }
}
