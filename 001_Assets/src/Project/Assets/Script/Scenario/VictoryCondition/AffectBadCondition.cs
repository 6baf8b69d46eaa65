/*
 * Passes once enough distinct enemies have received a harmful condition. The handler is attached
 * to each enemy at wave start and detached at wave end, while the record of counted units is kept
 * across waves.
 */
using System.Collections.Generic;

namespace Forest.VictoryConditions
{
    public class AffectBadCondition : VictoryCondition
    {
        Dictionary<Unit, int> units;
        int count;
        int current;

        public AffectBadCondition(int count)
        {
            this.count = count;
            this.current = 0;
            this.units = new Dictionary<Unit, int>();
        }

        override public bool IsPassed
        {
            get
            {
                return current >= count;
            }
        }

        override public void OnBeginWave()
        {
            foreach (Enemy enemy in GameManager.Instance.Enemies)
                enemy.ConditionAdded += OnConditionAdded;
        }

        override public void OnEndWave()
        {
            foreach (Enemy enemy in GameManager.Instance.Enemies)
                enemy.ConditionAdded -= OnConditionAdded;
        }

        void OnConditionAdded(Unit unit, ConditionKind kind)
        {
            // Each unit counts at most once: with count 2, poisoning enemy A twice leaves current
            // at 1, and only a second enemy raises it to 2.
            if (units.ContainsKey(unit))
                return;

            // Positive conditions are ignored and do not record the unit, so a later harmful
            // condition on that unit still counts.
            if (unit.Conditions[kind].IsPositive == false)
            {
                units.Add(unit, 1);
                current++;
            }
        }
    }
}
