/*
 * Plain public-field classes that describe the first save layout. SaveData_V2's constructor reads
 * them to build the next layout. Stage clear info is keyed by level name and units by symbol, and
 * each party is a list of member strings.
 */
using System.Collections.Generic;

namespace Forest
{
    public class SaveData_V1
    {
        public UserBasicInfo_V1 basic;
        public Dictionary<string /*levelName*/, StageClearInfo_V1> stageClearInfos;
        public Dictionary<string /*symbol*/, UnitInfo_V1> units;
        public List<PartyInfo_V1> parties;
    }

    public class UserBasicInfo_V1
    {
        public int numOfMagicJems;
        public int maxAp;
        public int currentAp;
        public int currentPartyID;
        public bool inverseBombPosition;
    }

    public class StageClearInfo_V1
    {
        public string symbol;
        public LevelClearInfo_V1[] levelClearInfoTable;
    }

    public class LevelClearInfo_V1
    {
        public int tryCount;
        public int clearCount;
        public int starMask;
        public int minSteps;
    }

    public class UnitInfo_V1
    {
        public string symbol;
        public int exp;
        public int awakeness;
        public bool isLocked;
    }

    public class PartyInfo_V1
    {
        public string[] members;
    }
}
