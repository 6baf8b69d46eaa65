/*
 * Watches only enemies whose Property equals the constructor's target. A single entry into the
 * player zone by one of them fails the condition for good.
 */
using Priratix;
using UnityEngine.SocialPlatforms;

namespace Forest.VictoryConditions
{
	public class NoEntryToPlayerField : VictoryCondition
	{
		private UnitProperty  target;
		private bool          failure;


		public NoEntryToPlayerField(UnitProperty target)
		{
			this.target = target;
			this.failure = false;
		}


		public override bool IsPassed { get { return !this.failure; } }


		public override void OnBeginWave()
		{
			foreach (var enemy in GameManager.Instance.Enemies) {
				// The same filter is used to attach and detach, so every subscribed handler is
				// removed at wave end.
				if (enemy.Property != this.target) {
					continue;
				}

				enemy.LocationChanged += this.OnLocationChanged;
			}
		}


		public override void OnEndWave()
		{
			foreach (var enemy in GameManager.Instance.Enemies) {
				if (enemy.Property != this.target) {
					continue;
				}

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
