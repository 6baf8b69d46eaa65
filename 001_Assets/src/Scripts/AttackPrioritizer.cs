/*
 * Picks which of four directions a unit should attack. Callers pass one location sequence per
 * Direction, indexed by the enum's integer value, and directions are tried in the order front,
 * clockwise, counterclockwise, reverse. Front takes the first direction with a non-empty location
 * sequence. Every other method resolves the units on those locations and keeps the direction with
 * the strictly highest score, so ties go to the earlier direction. Methods that prefer the
 * smallest value turn it into a score by subtracting it from int.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priratix;

namespace Forest
{
    /// <summary>
    ///   <para>攻撃対象を選択する機能を提供します.</para>
    ///   
    /// </summary>
    public static class AttackPrioritizer
    {

        /// <summary>
        ///   <para>指定された攻撃優先度算出方法に基づき、攻撃対象の方向を返却します</para>
        ///   <para>ターゲットが存在しない場合は、null を返却します.</para>
        /// </summary>
        /// <param name="unit">攻撃ユニット情報</param>
        /// <param name="locations">
        ///   各方向について順に<see cref="Direction"/>、
        ///   攻撃対象となるロケーションの列挙体を格納した配列を指定する.</param>
        public static Direction? Select(Unit unit, params IEnumerable<Location>[] locations)
        {
            // Uses the unit's own facing and its configured prioritize method.
            return Select(unit.Direction, unit.Status.AttackPrioritizeMethod, locations);
        }

        /// <summary>
        ///   <para>指定された攻撃優先度算出方法に基づき、攻撃対象の方向を返却します</para>
        ///   <para>ターゲットが存在しない場合は、null を返却します.</para>
        /// </summary>
        /// <param name="locations">
        ///   各方向について順に<see cref="Direction"/>、
        ///   攻撃対象となるロケーションの列挙体を格納した配列を指定する.</param>
        /// <param name="method">優先度算出方法</param>
        public static Direction? Select(Direction front, AttackPrioritizeMethod method, params IEnumerable<Location>[] locations)
        {
            // Every method other than Front maps to a scorer. An unlisted method returns the
            // current facing without checking for targets.
            switch (method)
            {
                case AttackPrioritizeMethod.Front:
                    return Select_Front(front, locations);
                case AttackPrioritizeMethod.MinHp:
                    return Select_FrontScored(front, locations, CalcScore_MinHp);
                case AttackPrioritizeMethod.MaxHp:
                    return Select_FrontScored(front, locations, CalcScore_MaxHp);
                case AttackPrioritizeMethod.MinHpRate:
                    return Select_FrontScored(front, locations, CalcScore_MinHpRate);
                case AttackPrioritizeMethod.MaxHpRate:
                    return Select_FrontScored(front, locations, CalcScore_MaxHpRate);
                case AttackPrioritizeMethod.MinLevel:
                    return Select_FrontScored(front, locations, CalcScore_MinLevel);
                case AttackPrioritizeMethod.MaxLevel:
                    return Select_FrontScored(front, locations, CalcScore_MaxLevel);
                case AttackPrioritizeMethod.MinAtk:
                    return Select_FrontScored(front, locations, CalcScore_MinAtk);
                case AttackPrioritizeMethod.MaxAtk:
                    return Select_FrontScored(front, locations, CalcScore_MaxAtk);
                case AttackPrioritizeMethod.MinDef:
                    return Select_FrontScored(front, locations, CalcScore_MinDef);
                case AttackPrioritizeMethod.MaxDef:
                    return Select_FrontScored(front, locations, CalcScore_MaxDef);
                case AttackPrioritizeMethod.MinMDef:
                    return Select_FrontScored(front, locations, CalcScore_MinMDef);
                case AttackPrioritizeMethod.MaxMDef:
                    return Select_FrontScored(front, locations, CalcScore_MaxMDef);
                case AttackPrioritizeMethod.MinAtkSpan:
                    return Select_FrontScored(front, locations, CalcScore_MinAtkSpan);
                case AttackPrioritizeMethod.MaxAtkSpan:
                    return Select_FrontScored(front, locations, CalcScore_MaxAtkSpan);
                case AttackPrioritizeMethod.Healer:
                    return Select_FrontScored(front, locations, CalcScore_Healer);
                default:
                    // ここには来ないはず
                    return front;
            }
        }

        static Direction? Select_Front(Direction front, params IEnumerable<Location>[] locations)
        {
            foreach (var dir in DefaultDirectionOrder(front))
            {
                // Checks only that the direction has locations, not that any unit stands on them.
                if (!locations[(int)dir].IsEmpty())
                {
                    return dir;
                }
            }
            return null;
        }

        /// <summary>
        /// 合計点が高い場所を優先する
        /// </summary>
        static Direction? Select_FrontScored(Direction front, IEnumerable<Location>[] locations, Func<IEnumerable<Unit>, int> scorer)
        {
            Direction? select = null;
            // Starts below every possible score, so the first direction with units is always
            // taken, even at a score of 0.
            int max = -1;
            foreach (var dir in DefaultDirectionOrder(front))
            {
                var units = LocationsToUnits(locations[(int)dir]);
                // Directions with no units are skipped; if none has units, the result is null.
                if (units.IsEmpty()) { continue; }
                var score = scorer(units);
                // Strict comparison: on equal scores, the direction seen first in the order wins.
                if (score > max)
                {
                    select = dir;
                    max = score;
                }
            }
            return select;
        }
        static int CalcScore_MinHp(IEnumerable<Unit> units)
        {
            // Only the first unit yielded for the direction is scored, not the whole group.
            var u = units.First();
            // int.MaxValue minus Hp makes lower Hp score higher, so Hp 30 scores above Hp 80.
            return int.MaxValue - u.Hp; // スコアの最小化なので減算
        }

        static int CalcScore_MaxHp(IEnumerable<Unit> units)
        {
            var u = units.First();
            return u.Hp;
        }

        static int CalcScore_MinHpRate(IEnumerable<Unit> units)
        {
            var u = units.First();
            // Hp is expressed in ten-thousandths of MaxHp and then inverted: 45 of 60 gives 7500,
            // so the score here is 2500.
            return 10000 - (u.Hp * 10000 / u.Status.MaxHp); // スコアの最小化なので減算
        }

        static int CalcScore_MaxHpRate(IEnumerable<Unit> units)
        {
            var u = units.First();
            return u.Hp * 10000 / u.Status.MaxHp;
        }

        static int CalcScore_MinLevel(IEnumerable<Unit> units)
        {
            var u = units.First();
            return int.MaxValue - u.Level; // スコアの最小化なので減算
        }

        static int CalcScore_MaxLevel(IEnumerable<Unit> units)
        {
            var u = units.First();
            return u.Level;
        }

        static int CalcScore_MinAtk(IEnumerable<Unit> units)
        {
            var u = units.First();
            return int.MaxValue - u.Status.Atk; // スコアの最小化なので減算
        }

        static int CalcScore_MaxAtk(IEnumerable<Unit> units)
        {
            var u = units.First();
            return u.Status.Atk;
        }


        static int CalcScore_MinDef(IEnumerable<Unit> units)
        {
            var u = units.First();
            return int.MaxValue - u.Status.Def; // スコアの最小化なので減算
        }

        static int CalcScore_MaxDef(IEnumerable<Unit> units)
        {
            var u = units.First();
            return u.Status.Def;
        }

        static int CalcScore_MinMDef(IEnumerable<Unit> units)
        {
            var u = units.First();
            return int.MaxValue - u.Status.MDef; // スコアの最小化なので減算
        }

        static int CalcScore_MaxMDef(IEnumerable<Unit> units)
        {
            var u = units.First();
            return u.Status.MDef;
        }

        static int CalcScore_MinAtkSpan(IEnumerable<Unit> units)
        {
            var u = units.First();
            // AtkSpan is scaled by 10000 and truncated, so fractional spans still differ: 1.25
            // becomes 12500.
            return int.MaxValue - (int)(u.Status.AtkSpan * 10000); // スコアの最小化なので減算
        }

        static int CalcScore_MaxAtkSpan(IEnumerable<Unit> units)
        {
            var u = units.First();
            return (int)(u.Status.AtkSpan * 10000);
        }

        static int CalcScore_Healer(IEnumerable<Unit> units)
        {
            // Counts every healer in the direction, so the direction with the most healers wins. A
            // direction with units but no healer scores 0 and is still chosen when nothing beats
            // it.
            return units.Count(
                unit => unit.Status.AttackType.type == AttackType.Heal || unit.Status.AttackType.type == AttackType.FixedHeal
            );
        }

        /// <summary>
        /// Lazy; each enumeration of the result queries GameManager again.
        /// </summary>
        static IEnumerable<Unit> LocationsToUnits(IEnumerable<Location> locations)
        {
            foreach (var loc in locations)
            {
                foreach (var unit in GameManager.Instance.GetUnitsByLocation(loc))
                {
                    yield return unit;
                }
            }
        }

        /// <summary>
        /// Front first, then the clockwise neighbor, then the counterclockwise neighbor, and the
        /// opposite direction last.
        /// </summary>
        static IEnumerable<Direction> DefaultDirectionOrder(Direction front)
        {
            yield return front;
            yield return DirectionHelper.RotateCW(front);
            yield return DirectionHelper.RotateCCW(front);
            yield return DirectionHelper.Reverse(front);
        }
    }
}
