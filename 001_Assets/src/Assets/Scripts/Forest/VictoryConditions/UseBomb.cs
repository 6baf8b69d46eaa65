/*
 * Passes only after some wave ends with BombCount below 3, and then stays passed.
 */
namespace Forest.VictoryConditions
{
	public class UseBomb : VictoryCondition
	{
		private bool useBomb;


		public UseBomb() {}


		public override bool IsPassed { get { return this.useBomb; } }


		public override void OnEndWave()
		{
			if (GameManager.Instance.BombCount < 3) {
				this.useBomb = true;
			}
		}
	}
}
