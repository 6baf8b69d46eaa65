/*
 * Fails as soon as any party member receives the given condition kind, and passes otherwise. It
 * subscribes to the party members when constructed and unsubscribes only at game end, so the party
 * must already exist when this is created.
 */
namespace Forest.VictoryConditions
{
    public class AvoidUnitCondition : VictoryCondition
    {
        ConditionKind condition;

        bool failure;

        public AvoidUnitCondition(ConditionKind condition)
        {
            this.condition = condition;

            this.failure = false;

            foreach (PlayerCharacter character in GameManager.Instance.Party.Members)
                character.ConditionAdded += OnConditionAdded;
        }

        override public bool IsPassed
        {
            get
            {
                return !this.failure;
            }
        }

        override public void OnEndGame()
        {
            foreach (PlayerCharacter character in GameManager.Instance.Party.Members)
                character.ConditionAdded -= OnConditionAdded;
        }

        void OnConditionAdded(Unit unit, ConditionKind condition)
        {
            // The flag is never cleared, so a condition that is later removed still leaves the
            // goal failed.
            if (this.condition == condition)
                failure = true;
        }
    }
}
