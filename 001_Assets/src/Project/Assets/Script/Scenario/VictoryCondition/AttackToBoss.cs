/*
 * Passes once enough different player characters have damaged a boss. Only enemies flagged as boss
 * get the damage handler, attached at wave start and removed at wave end, and the tally of
 * attackers is kept across waves.
 */
using System.Collections.Generic;

namespace Forest.VictoryConditions
{
    public class AttackToBoss : VictoryCondition
    {
        int count;
        Dictionary<Unit, int> attack;

        public AttackToBoss(int count)
        {
            this.count = count;
            attack = new Dictionary<Unit, int>();
        }

        override public bool IsPassed
        {
            get
            {
                // Counts distinct attackers, not hits: with count 2, one character hitting five
                // times still fails until a second character lands a hit.
                return attack.Count >= count;
            }
        }

        override public void OnBeginWave()
        {
            foreach (Enemy enemy in GameManager.Instance.Enemies)
            {
                if (enemy.Property.boss == false)
                    continue;

                enemy.Damaged += OnDamaged;
            }
        }

        override public void OnEndWave()
        {
            foreach (Enemy enemy in GameManager.Instance.Enemies)
            {
                if (enemy.Property.boss == false)
                    continue;

                enemy.Damaged -= OnDamaged;
            }
        }

        void OnDamaged(Unit unit, Unit attacker, AttackProperty attackProp, int damage, int prevHp, bool isCounter)
        {
            // A null attacker also fails this type test and is skipped.
            if ((attacker is PlayerCharacter) == false)
                return;

            // Hits per attacker are tallied, but only the number of distinct keys decides the
            // result.
            if (attack.ContainsKey(attacker))
                attack[attacker]++;
            else
                attack.Add(attacker, 1);
        }
    }
}
