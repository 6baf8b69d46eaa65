/*
 * Fails once any party member present at construction takes a killing hit. The handlers are
 * detached when the game ends.
 */
namespace Forest.VictoryConditions
{
	public class NoContinueNoDeath : VictoryCondition
	{
		private bool failure;


		public NoContinueNoDeath()
		{
			this.failure = false;
			foreach (var member in GameManager.Instance.Party.Members) {
				member.Damaged += this.OnDamaged;
			}
		}


		public override bool IsPassed { get { return !this.failure; } }


		public override void OnEndGame()
		{
			foreach (var member in GameManager.Instance.Party.Members) {
				member.Damaged -= this.OnDamaged;
			}
		}


		private void OnDamaged(Unit unit,
		                       Unit attacker, AttackProperty attackProp, int damage,
		                       int prevHp, bool isCounter)
		{
			// Counts only hits with positive damage that take a living member to zero HP.
			if (unit.Hp > 0 || damage <= 0 || prevHp <= 0) {
				return;
			}

			this.failure = true;
		}
	}
}
