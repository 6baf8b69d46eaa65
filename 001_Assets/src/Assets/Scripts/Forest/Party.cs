/*
 * Holds a fixed array of eight player characters. Members exposes that array itself, which
 * PartyGenerator fills slot by slot, and ActiveMembers filters it for IsActive each time it is
 * enumerated.
 */
using System.Linq;
using System.Collections.Generic;
using Priratix;

namespace Forest {
 public class Party {

	public const int NumberOfMembers = 8;
	private PlayerCharacter[] members = new PlayerCharacter[NumberOfMembers];

	public static int NumberOfParties = 5;


	[DebugEntity(Caption = "メンバーの集合", Order = 100)]
	public PlayerCharacter[] Members {
		get {
			return members;
		}
	}

    public IEnumerable<PlayerCharacter> ActiveMembers{
		get {
			return members.Where(m => m.IsActive);
		}
	}
 }
}
