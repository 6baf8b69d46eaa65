/*
 * Builds a Party from saved user data. Each of the chosen party's eight member unit IDs gets a
 * fixed grid slot and facing. It is then looked up in the unit property sheet and turned into a
 * character with its saved level and full Hp.
 */
using Priratix;

namespace Forest {
 public static class PartyGenerator {
	public static Party CreateCurrentParty() {
		return CreateParty(UserDataManager.Instance.BasicInfo.CurrentPartyID);
	}

	public static Party CreateParty(int partyID) {
		var partyInfo = UserDataManager.Instance.Parties[partyID];

		// Slot order matches Members indexes 0 to 7: three front cells at y = -1, two middle cells
		// beside the empty centre (0, 0), and three back cells at y = 1.
		PartyLayoutInfo[] layoutInfos = new PartyLayoutInfo[]{
			// 前衛
			new PartyLayoutInfo(new Location(-1, -1), Direction.Up, partyInfo.Members[0], UserDataManager.Instance.Units[partyInfo.Members[0]].Level),
			new PartyLayoutInfo(new Location(0, -1), Direction.Up, partyInfo.Members[1], UserDataManager.Instance.Units[partyInfo.Members[1]].Level),
			new PartyLayoutInfo(new Location(1, -1), Direction.Right, partyInfo.Members[2], UserDataManager.Instance.Units[partyInfo.Members[2]].Level),

			// 中衛
			new PartyLayoutInfo(new Location(-1, 0), Direction.Left, partyInfo.Members[3], UserDataManager.Instance.Units[partyInfo.Members[3]].Level),
			new PartyLayoutInfo(new Location(1, 0), Direction.Right, partyInfo.Members[4], UserDataManager.Instance.Units[partyInfo.Members[4]].Level),

			// 後衛
			new PartyLayoutInfo(new Location(-1, 1), Direction.Left, partyInfo.Members[5], UserDataManager.Instance.Units[partyInfo.Members[5]].Level),
			new PartyLayoutInfo(new Location(0, 1), Direction.Down, partyInfo.Members[6], UserDataManager.Instance.Units[partyInfo.Members[6]].Level),
			new PartyLayoutInfo(new Location(1, 1), Direction.Down, partyInfo.Members[7], UserDataManager.Instance.Units[partyInfo.Members[7]].Level)
		};

		var sheet = PropertyManager.Instance.UnitPropertySheet;
		var party = new Party();
		for (int i = 0; i < Party.NumberOfMembers; ++i) {
			var property = sheet.Records[layoutInfos[i].Unit];

			PlayerCharacter member = null;

			// Units whose class symbol is "princess" become the Princess subtype, for which HPBar
			// never shows a bar.
			if (property.Class.symbol == "princess") {
				member = new Princess();
			}
			else {
				member = new PlayerCharacter();
			}

			member.Location = layoutInfos[i].Location;
			member.Direction = layoutInfos[i].Direction;
			member.Property = property;
			member.Level = layoutInfos[i].Level;
			// Hp starts at the maximum from Status, which is read after Property and Level are
			// set.
			member.Hp = member.Status.MaxHp;

			party.Members[i] = member;
		}

		return party;
	}
 }
}
