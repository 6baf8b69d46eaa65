/*
 * Holds one party slot's grid location, facing, unit ID and level, as PartyGenerator passes them
 * into each new member.
 */
using Priratix;

namespace Forest {
	public class PartyLayoutInfo {
        public PartyLayoutInfo(Location loc, Direction dir, string unit, int level) {
			this.Location = loc;
			this.Direction = dir;
			this.Unit = unit;
			this.Level = level;
        }
		
		public Location		Location{ get; set;}
		public Direction	Direction{ get; set;}
        public string 		Unit{ get; set; }
		public int 			Level{ get; set; }
	}
}
