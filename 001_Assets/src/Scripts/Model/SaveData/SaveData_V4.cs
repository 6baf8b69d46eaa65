/*
 * Fourth save layout. Its upgrade from SaveData_V3 keeps only the bomb position, the chapter
 * scroll position and the parties, and drops basic info, stage clear infos and units.
 */
using System.Collections.Generic;

namespace Forest
{
    public class SaveData_V4
    {
        public int version;
        public bool inverseBombPosition;
        public float chapterScrollPos;
        public List<PartyInfo_V1> parties;

        public SaveData_V4() { }
        public SaveData_V4(SaveData_V3 oldData)
        {
            this.inverseBombPosition = oldData.basic.inverseBombPosition;
            this.chapterScrollPos = oldData.basic.chapterScrollPos;
            this.parties = oldData.parties;
        }
    }
}
