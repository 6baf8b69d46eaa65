/*
 * Passes once any enemy is damaged by a player character or trap of the configured class. Damage
 * handlers are attached to each enemy for the length of a wave, and once the flag is set it is
 * never reset.
 */
namespace Forest.VictoryConditions
{
    public class AttackAny : VictoryCondition
    {
        ClassProperty class_;
        bool pass;

        public AttackAny(ClassProperty class_)
        {
            this.class_ = class_;
        }

        override public bool IsPassed
        {
            get
            {
                return this.pass;
            }
        }

        override public void OnBeginWave()
        {
            foreach (Enemy enemy in GameManager.Instance.Enemies)
                enemy.Damaged += OnDamaged;
        }

        override public void OnEndWave()
        {
            foreach (Enemy enemy in GameManager.Instance.Enemies)
                enemy.Damaged -= OnDamaged;
        }

        void OnDamaged(Unit unit, Unit attacker, AttackProperty attackProp, int damage, int prevHp, bool isCounter)
        {
            if (attacker == null)
                return;
            // Only player characters and traps qualify; damage with no attacker or from any other
            // unit is ignored.
            if ((attacker is PlayerCharacter) == false && (attacker is Trap) == false)
                return;

            if (class_ == attacker.Property.Class)
                pass = true;
            else if (attacker is Trap)
            {
                // A trap whose own class does not match is credited to its owner, which must
                // itself be a player character of that class.
                attacker = (attacker as Trap).OwnerUnit;
                if ((attacker is PlayerCharacter) && class_ == attacker.Property.Class)
                    pass = true;
            }
        }
    }
}
