/*
 * Fifth save layout, built from SaveData_V4. It drops inverseBombPosition and leaves mute false
 * and currentPartyID zero.
 */
using System.Collections.Generic;

namespace Forest
{
	public class SaveData_V5
	{
		public int version;
		public float chapterScrollPos;
        public bool mute;
		public List<PartyInfo_V1> parties;
		public int currentPartyID;

		public SaveData_V5() { }

		public SaveData_V5(SaveData_V4 oldData)
		{
			this.chapterScrollPos = oldData.chapterScrollPos;
			this.parties = oldData.parties;
		}
	}
}
