/*
 * Fails permanently once any wave ends with BombCount below 3.
 */
namespace Forest.VictoryConditions
{
	public class UnuseBomb : VictoryCondition
	{
		private bool  useBomb;


		public UnuseBomb() {}

		public override bool IsPassed { get { return !this.useBomb; } }

		public override void OnEndWave()
		{
			if (GameManager.Instance.BombCount < 3) {
				this.useBomb = true;
			}
		}
	}
}
