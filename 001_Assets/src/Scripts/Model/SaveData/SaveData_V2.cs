/*
 * Second save layout. Its constructors upgrade a SaveData_V1 by rebuilding only the basic info and
 * assigning the old stage, unit and party collections by reference. The parameterless constructors
 * leave every field at its default, and neither constructor sets version.
 */
using System;
using System.Collections.Generic;

namespace Forest
{
	public class SaveData_V2
	{
		public int version;
		public UserBasicInfo_V2 basic;
		public Dictionary<string /*levelName*/, StageClearInfo_V1> stageClearInfos;
		public Dictionary<string /*symbol*/, UnitInfo_V1> units;
		public List<PartyInfo_V1> parties;

		public SaveData_V2() { }

		public SaveData_V2(SaveData_V1 oldData)
		{
			this.basic = new UserBasicInfo_V2(oldData.basic);
			this.stageClearInfos = oldData.stageClearInfos;
			this.units = oldData.units;
			this.parties = oldData.parties;
		}

	}

	public class UserBasicInfo_V2
	{
		public const int NumberOfEventFlags = 64;

		public int numOfMagicJems;
		public int apAtLastUpdate;
		public DateTime apLastUpdateTime;
		public int currentPartyID;
		public bool inverseBombPosition;
		public DateTime lastLoginTime;
		public int[] eventFlags;

		public UserBasicInfo_V2() { }

		public UserBasicInfo_V2(UserBasicInfo_V1 oldData)
		{
			this.numOfMagicJems = oldData.numOfMagicJems;
			// The V1 current AP becomes apAtLastUpdate, timestamped with the current client time.
			// maxAp has no V2 field and is dropped.
			this.apAtLastUpdate = oldData.currentAp;
			this.apLastUpdateTime = ClientTime.Now;
			this.currentPartyID = oldData.currentPartyID;
			this.inverseBombPosition = oldData.inverseBombPosition;
			this.lastLoginTime = ClientTime.Now;
			// 64 / 32 gives an array of two ints, both starting at zero.
			this.eventFlags = new int[64 / 32];
		}
	}
}
