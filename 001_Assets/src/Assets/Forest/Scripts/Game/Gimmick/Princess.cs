/*
 * A player character whose extra attack temporarily switches on a mode that widens its attack
 * range to all cells and aims it at enemies. The mode is switched on and status recalculated
 * before the base attack runs, and both are undone if that attack fails. While it is neither
 * sliding nor attacking, its pinch check turns it toward the first active enemy with no obstacle
 * in between. Max HP is always forced to 1. When an extra attack finishes, every active Princess
 * in the party heals each active member and applies its skill's additional effects, then this
 * instance leaves extra mode.
 */
using Priratix;
using System.Linq;
using UnityEngine;

namespace Forest
{
    /// <summary>
    /// 姫.
    /// </summary>
    public class Princess : PlayerCharacter
    {
        private bool extraMode;
        ////////////////////////////////////////////////////////////////
        #region G/S

        public bool IsExtraMode
        {
            get { return extraMode; }
        }
        #endregion G/S

        public override bool ExtraAttack()
        {
            // The flag is set and status recalculated before base.ExtraAttack, so the base check
            // already sees the widened range and enemy target.
            extraMode = true;
            CalculateStatus();
            if (base.ExtraAttack())
            {
                Direction = Direction.Down;
                return true;
            }
            extraMode = false;
            CalculateStatus();
            return false;
        }

        protected override void UpdatePinch()
        {
            // Any active condition that forbids turning leaves both IsPinch and Direction
            // unchanged.
            if (Conditions.Any(cond => cond.IsActive && cond.ForbidsTurning)) return;

            var parent = View.Transform.parent.GetComponent<SlidePiece>();
            if (!parent.IsSliding && !View.IsAttacking)
            {
                // A null result from DetectObstacle counts as a clear line, and the first such
                // enemy in ActiveEnemies order is chosen.
                var pinEnemy = GameManager.Instance.ActiveEnemies.FirstOrDefault(enemy => DetectObstacle(enemy) == null);
                IsPinch = pinEnemy != null;
                if (IsPinch)
                {
                    Direction = LocationUtility.CalcDirection(Location, pinEnemy.Location, SelectDirection);
                }
            }
        }

        protected override UnitStatus AdjustStatus(UnitStatus baseStatus)
        {
            var status = base.AdjustStatus(baseStatus);
            if(extraMode)
            {
                status.ExtraMode = extraMode;
                status.AttackRange = CellRange.All;
                status.AttackTarget = UnitCategoryMask.Enemy;
            }
            // Applied after the extra-mode changes and outside the if, so the cap holds in both
            // modes.
            status.MaxHp = 1;
            return status;
        }


        internal override void OnExtraAttackFinished()
        {
	        var party = GameManager.Instance.Party;
            // The loop covers every active Princess in the party, not only this instance.
            var decoyMembers = party.ActiveMembers.Where(m => m is Princess).Select(m => (Princess)m);
            foreach(var decoy in decoyMembers)
            {
                var skill = decoy.Generation.Skill;
                if (skill == null) continue;
                foreach (var member in party.ActiveMembers)
                {
                    if (skill.healRate > 0)
                    {
                        // Integer percentage. For example, MaxHp 250 with healRate 30 gives 7500 /
                        // 100 = 75. MaxHp 3 with rate 10 gives 0, which the clamp raises to 1.
                        var healAmount = (member.Status.MaxHp * skill.healRate) / 100;
                        healAmount = Priratix.Utility.Clamp(healAmount, 1, 9999);
                        member.Heal(decoy, null, healAmount, false);
                    }
                    // additional and addCharge are read by the same index, so addCharge needs at
                    // least as many entries as additional.
                    int n = skill.additional.Count;
                    for (int i = 0; i < n; ++i)
                    {
                        var prop = skill.additional[i];
                        var charge = skill.addCharge[i];
                        member.AffectAdditionalEffect(prop, charge);
                    }
                }
            }
            // Only this instance's mode is cleared here, even though other Princess members also
            // applied their skills.
            extraMode = false;
            CalculateStatus();
        }
    }
}
