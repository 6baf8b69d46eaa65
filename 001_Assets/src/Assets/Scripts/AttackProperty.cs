/*
 * Holds the settings of one attack as settable properties with no logic of its own: the assets and
 * sounds it uses, how it travels, how strong it is, and the extra effects and per-terrain rates
 * that apply. ToString gives the runtime type name followed by the symbol.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Forest
{
	public class AttackProperty
	{
		public string symbol { get; set; }
		public string prefab { get; set; }
		public string se { get; set; }
		public AttackTrajectory trajectory { get; set; }
		public float speed { get; set; }
		public float cookie { get; set; }
		public int power { get; set; }
		public AttackType type { get; set; }
		public AttackAdditionalEffect additional { get; set; }
		public int addCharge { get; set; }
		public List<AttackSpecialEffect> special { get; set; }
		public bool touch { get; set; }
		public List<int> fromTerrainRates { get; set; }
		public List<int> toTerrainRates { get; set; }
		public string hitEffect { get; set; }
		public HitEffectPosition effectPos { get; set; }
		public string hitSE { get; set; }
		public override string ToString()
		{
			return GetType().Name + ": " + symbol;
		}
	}
}
