/*
 * Adds a unit by symbol: an existing entry gains one awakening, capped by Awakeness, otherwise a
 * new level-1 unit is stored, and the entry is returned.
 */
using System.Collections.Generic;

namespace Forest
{
public static class UnitInfoDictionaryExtension
{
    public static UnitInfo JoinUnit(this Dictionary<string, UnitInfo> self, string symbol)
    {
        UnitInfo info;
        if (self.TryGetValue(symbol, out info))
        {
            info.Awakeness += 1;
        }
        else
        {
            info = new UnitInfo(symbol, 1);
            self.Add(symbol, info);
        }
        return info;
    }
}

}  // end of namespace
