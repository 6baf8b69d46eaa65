/*
 * Third save layout, built from SaveData_V2. Basic info splits jems into gift and purchased counts
 * and adds player ID, login-series, view and scroll settings. Unit records lose isLocked. Stage
 * clear infos and parties are carried over by reference, and units are copied into new UnitInfo_V3
 * objects.
 */
using System;
using System.Collections.Generic;

namespace Forest
{
    public class SaveData_V3
    {
        public int version;
        public UserBasicInfo_V3 basic;
        public Dictionary<string /*levelName*/, StageClearInfo_V1> stageClearInfos;
        public Dictionary<string /*symbol*/, UnitInfo_V3> units;
        public List<PartyInfo_V1> parties;

        public SaveData_V3() { }

        public SaveData_V3(SaveData_V2 oldData)
        {
            this.basic = new UserBasicInfo_V3(oldData.basic);
            this.stageClearInfos = oldData.stageClearInfos;
            this.units = new Dictionary<string, UnitInfo_V3>();
            this.parties = oldData.parties;

            // The new dictionary is keyed by each unit's own symbol, not by the old key. If two
            // old units share a symbol, Add throws ArgumentException.
            foreach (var unitInfoV1 in oldData.units.Values) {
                this.units.Add(unitInfoV1.symbol, new UnitInfo_V3(unitInfoV1));
            }
        }
    }

    public class UserBasicInfo_V3
    {
        public const int NumberOfEventFlags = 64;

        public string playerID;
        public int giftJems;
        public int purchasedJems;
        public int apAtLastUpdate;
        public DateTime apLastUpdateTime;
        public int currentPartyID;
        public bool inverseBombPosition;
        public bool isFrontView;
        public DateTime loginSeriesBeginTime;
        public int loginBonus;
        public DateTime lastLoginTime;
        public int[] eventFlags;
        public bool bannerView;
        public float chapterScrollPos;

        /// <summary>
        /// Sets all three timestamps to now, so a fresh save does not start from DateTime.MinValue.
        /// </summary>
        public UserBasicInfo_V3()
        {
            this.apLastUpdateTime = ClientTime.Now;
            this.lastLoginTime = ClientTime.Now;
            this.loginSeriesBeginTime = ClientTime.Now;
        }

        public UserBasicInfo_V3(UserBasicInfo_V2 oldData)
        {
            // Every V2 jem becomes a gift jem. purchasedJems, playerID, loginBonus, bannerView and
            // chapterScrollPos keep their defaults.
            this.giftJems = oldData.numOfMagicJems;
            this.apAtLastUpdate = oldData.apAtLastUpdate;
            this.apLastUpdateTime = oldData.apLastUpdateTime;
            this.currentPartyID = oldData.currentPartyID;
            this.inverseBombPosition = oldData.inverseBombPosition;
            this.isFrontView = false;
            // The login series restarts at upgrade time, while the previous lastLoginTime is kept.
            this.loginSeriesBeginTime = ClientTime.Now;
            this.lastLoginTime = oldData.lastLoginTime;
            this.eventFlags = oldData.eventFlags;
        }
    }

    public class UnitInfo_V3
    {
        public string symbol;
        public int exp;
        public int awakeness;

        public UnitInfo_V3() { }

        public UnitInfo_V3(UnitInfo_V1 oldData)
        {
            this.symbol = oldData.symbol;
            this.exp = oldData.exp;
            this.awakeness = oldData.awakeness;
        }
    }
}
