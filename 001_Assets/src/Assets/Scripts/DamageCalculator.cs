/*
 * Turns one attack into a signed hit-point change: a base value chosen by attack type, scaled by
 * damageRate, then adjusted by both units' conditions and by terrain and special-effect
 * percentages. Positive results are damage, negative ones healing.
 */
namespace Forest
{
    using Priratix;
    using UnityEngine;

    public static class DamageCalculator
    {
        /// <summary>
        /// Upper bound only for the clamped types; the later multipliers can still push a result
        /// past it.
        /// </summary>
        public const int MaxDamage = 9999;

        public static int CalcDamage(Unit attacker, Unit blocker, AttackProperty attackProp, float damageRate)
        {
            int power = attackProp.power;
            int damage;
            switch (attackProp.type)
            {
                case AttackType.Physical:
                    damage = CalcPhysicalDamage(attacker, blocker, power);
                    // The lower clamp of 1 guarantees damage at this stage even when defence
                    // drives the formula to zero or below.
                    damage = Utility.Clamp(Mathf.RoundToInt(damage * damageRate), 1, MaxDamage);
                    break;
                case AttackType.Magical:
                    damage = CalcMagicalDamage(attacker, blocker, power);
                    damage = Utility.Clamp(Mathf.RoundToInt(damage * damageRate), 1, MaxDamage);
                    break;
                case AttackType.Extra:
                    damage = CalcExtraDamage(attacker, blocker, power);
                    damage = Utility.Clamp(Mathf.RoundToInt(damage * damageRate), 1, MaxDamage);
                    break;
                case AttackType.Heal:
                    damage = CalcHealPoint(attacker, blocker, power);
                    // Heals are clamped as positive amounts, then negated.
                    damage = -Utility.Clamp(Mathf.RoundToInt(damage * damageRate), 1, MaxDamage);
                    break;
                case AttackType.Fixed:
                    // No status formula and no clamp here: power 40 at rate 1.5 gives exactly 60.
                    damage = Mathf.RoundToInt(power * damageRate);
                    break;
                case AttackType.FixedHeal:
                    damage = -Mathf.RoundToInt(power * damageRate);
                    break;
                default:
                    damage = 0;
                    break;
            }

            // Conditions see the rated value; both multipliers then divide by 100 with truncation,
            // so 34 at a terrain rate of 60 becomes 20.
            damage = AdjustByUnitCondition(attacker, blocker, damage);
            damage = damage * CalcTerrainEffectRate(attacker, attackProp, blocker) / 100;
            damage = damage * CalcSpecialEffectRate(attackProp, blocker) / 100;
            return damage;
        }

        public static int CalcTerrainEffectRate(Unit attacker, AttackProperty attackProp, Unit blocker)
        {
            TerrainKind attackerTerrain = GetTerrainKind(attacker.Zone);
            TerrainKind blockerTerrain = GetTerrainKind(blocker.Zone);

            int attackerRate = attackProp.fromTerrainRates[(int)attackerTerrain];
            int blockerRate = attackProp.toTerrainRates[(int)blockerTerrain];

            // The two percentages combine multiplicatively: 120 and 50 give 120*50/100 = 60.
            int result = attackerRate * blockerRate / 100;
            return result;
        }

        public static int CalcSpecialEffectRate(AttackProperty attackProp, Unit blocker)
        {
            int result = 100;
            foreach (AttackSpecialEffect e in attackProp.special)
            {
                // e/3 picks the bit tested against the blocker's group mask and e%3 picks a bonus
                // of 50, 75 or 100; e = 4 tests bit 2 and adds 75. Matching effects stack on the
                // base 100.
                int a = 1 << (int)e / 3;
                int b = (int)blocker.Generation.group;
                if ((a & b) != 0)
                {
                    result += 50 + (int)e % 3 * 25;
                }
            }

            return result;
        }

        private static TerrainKind GetTerrainKind(System.Nullable<Direction> zone)
        {
            // A unit with no zone counts as standing on plain terrain.
            if (!zone.HasValue)
            {
                return TerrainKind.Plain;
            }

            return GameManager.Instance.LevelInfo.terrain[(int)zone.Value];
        }

        private static int AdjustByUnitCondition(Unit attacker, Unit blocker, int damage)
        {
            // Attacker conditions run first, then blocker conditions, each receiving the previous
            // result.
            foreach (UnitCondition cond in attacker.Conditions)
            {
                damage = cond.AdjustAttackDamage(attacker, blocker, damage);
            }

            foreach (UnitCondition cond in blocker.Conditions)
            {
                damage = cond.AdjustDefenceDamage(attacker, blocker, damage);
            }

            return damage;
        }

        private static int CalcPhysicalDamage(Unit attacker, Unit blocker, int power)
        {
            // Def above 200 zeroes the rate, leaving only the negative toughness term, which
            // CalcDamage lifts to 1.
            int defenceRate = 200 - blocker.Status.Def;
            defenceRate = Utility.Clamp(defenceRate, 0, int.MaxValue);

            // 物理的なかたさ補正.
            // 量に比例して増えていく.
            int toughnessCorrection = blocker.Status.Def / 5;
            toughnessCorrection = Utility.Clamp(toughnessCorrection, 0, 20);

            // 最後に、かたさ補正は防御割合補正の後に引く.
            int result = (attacker.Status.Atk + 3) * power / 100 * defenceRate / 200 - toughnessCorrection;
            return result;
        }

        private static int CalcMagicalDamage(Unit attacker, Unit blocker, int power)
        {
            int defenceRate = 200 - blocker.Status.MDef;
            defenceRate = Utility.Clamp(defenceRate, 0, int.MaxValue);

            // 魔法的なかたさ補正.
            // 量に比例して増えていく.
            int toughnessCorrection = blocker.Status.MDef / 5;
            toughnessCorrection = Utility.Clamp(toughnessCorrection, 0, 20);

            // 最後に、かたさ補正は防御割合補正の後に引く.
            int result = (attacker.Status.Atk + 3) * power / 100 * defenceRate / 200 - toughnessCorrection;
            return result;
        }

        private static int CalcExtraDamage(Unit attacker, Unit blocker, int power)
        {
            // The blocker is ignored: level 20 with power 150 gives 20*150/100 + 30 = 60.
            int result = attacker.Level * power / 100 + 30;
            return result;
        }

        private static int CalcHealPoint(Unit healer, Unit target, int power)
        {
            return healer.Status.Atk * power / 100;
        }
    }
}
