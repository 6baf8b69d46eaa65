/*
 * Fails once any enemy moves into the player zone during a wave. Handlers are attached at each
 * wave start and removed at its end, and the failure is never cleared.
 */
using Priratix;
using UnityEngine.SocialPlatforms;

namespace Forest.VictoryConditions
{
	public class NoEntryAllToPlayerField : VictoryCondition
	{
		private bool failure;


		public NoEntryAllToPlayerField()
		{
			this.failure = false;
		}


		public override bool IsPassed { get { return !this.failure; } }


		public override void OnBeginWave()
		{
			foreach (var enemy in GameManager.Instance.Enemies) {
				enemy.LocationChanged += this.OnLocationChanged;
			}
		}


		public override void OnEndWave()
		{
			foreach (var enemy in GameManager.Instance.Enemies) {
				enemy.LocationChanged -= this.OnLocationChanged;
			}
		}


		private void OnLocationChanged(Unit unit, Location prevLoc)
		{
			if (unit.IsOnThePlayerZone) {
				this.failure = true;
			}
		}
	}
}
