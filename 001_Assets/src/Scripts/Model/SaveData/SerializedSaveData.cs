using System.Collections.Generic;

namespace Forest
{
    /// <summary>
    /// サーバーから送られてくるユーザーデータ (version 5). 時刻はミリ秒の UNIX 時刻.
    /// </summary>
    public class SerializedSaveData
    {
        public int version;
        public string playerID;
        public long timestamp;
        public int giftJems;
        public int purchasedJems;
        public int apAtLastUpdate;
        public long apLastUpdateTime;
        public long lastLoginTime;
        public long loginSeriesBeginTime;
        public int loginBonus;
        public long? apCostCutBeginTime;
        public long? bonusBoostBeginTime;
        public int[] eventFlags;
        public bool freeGachaEnd;
        public bool bannerView;
        public List<SerializedUnitInfo> units;
        public List<StageClearInfo_V1> stageClearInfos;
    }
}
