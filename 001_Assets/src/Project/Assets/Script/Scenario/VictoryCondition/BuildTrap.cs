/*
 * Passes once party members have built at least the given number of traps in total, counting from
 * construction until game end, when the handlers are removed.
 */
namespace Forest.VictoryConditions
{
    public class BuildTrap : VictoryCondition
    {
        int count;
        int current;

        public BuildTrap(int count)
        {
            this.count = count;
            current = 0;

            foreach (PlayerCharacter character in GameManager.Instance.Party.Members)
                character.BuiltTrap += OnTrapBuilt;
        }

        override public bool IsPassed
        {
            get
            {
                return current >= count;
            }
        }

        override public void OnEndGame()
        {
            foreach (PlayerCharacter character in GameManager.Instance.Party.Members)
                character.BuiltTrap -= OnTrapBuilt;
        }

        void OnTrapBuilt(Unit unit, Trap trap)
        {
            // Every build counts, whichever character built it and whatever the trap.
            current++;
        }
    }
}
