/*
 * Turns an attacking unit's facing and CellRange into the grid cells it can strike.
 * GetTargetLocations maps each CellRange to a private iterator that builds a fixed shape from the
 * origin using Location.AddDirection and the direction's Reverse, RotateCW and RotateCCW. Filter
 * then keeps only the candidate cells that hold a unit passing unit.TestAttackTarget, and handles
 * All separately by scanning GameManager.ActiveUnits. The shape helpers are lazy yield iterators,
 * so the GameManager occupancy checks in the stopping shapes run only when the sequence is
 * enumerated, against the board as it is at that moment.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Priratix;

namespace Forest
{
	/// <summary>
	/// 範囲フィルタ
	/// </summary>
	public static class RangeFilter
	{
		/// <summary>
		/// マスタイプ、向きを加味して、ユニットの範囲を絞り込む
		/// </summary>
		/// <param name="unit"></param>
		/// <param name="direction"></param>
		/// <param name="range"></param>
		/// <returns></returns>
		public static IEnumerable<Location> Filter(Unit unit, Direction direction, CellRange range)
		{
			// Fetched once so that both branches, and the deferred Where lambdas below, query the
			// same GameManager instance.
			GameManager gameMan = GameManager.Instance;

			// CellRange.All skips the shape helpers entirely: the direction and the unit's own
			// cell are ignored, and every active unit accepted by TestAttackTarget contributes its
			// cell, wherever it stands.
			if (range == CellRange.All)
			{
				// Distinct collapses cells that hold more than one qualifying unit, so each target
				// cell is reported once; for example, two enemies on one cell give one Location.
				return gameMan.ActiveUnits
					.Where(u => unit.TestAttackTarget(u))
					.Select(u => u.Location)
					.Distinct();
			}

			// The same TestAttackTarget predicate is handed to the shape helpers, so the stopping
			// shapes (Front2, Front3, Front4, Front2Wide) halt on cells holding something this
			// unit can attack. The candidates can still include empty cells, which is why the
			// Where below keeps only cells where GetUnitsByLocation finds at least one unit
			// passing the test; nothing is evaluated until the caller enumerates the result.
			var possibleLocations = GetTargetLocations(unit.Location, direction, u => unit.TestAttackTarget(u), range);

			// possibleLocations のうち、ユニットが存在するものを返す
			return possibleLocations.Where(loc =>
				gameMan.GetUnitsByLocation(loc).Any(u => unit.TestAttackTarget(u)));

		}

		/// <summary>
		/// 向き付きでマス範囲を取得する
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <param name="range"></param>
		/// <returns></returns>
		public static IEnumerable<Location> GetTargetLocations(Location location, Direction direction, System.Func<Unit, bool> filter, CellRange range)
		{
			// This is pure dispatch from CellRange to one shape iterator, with no occupancy check
			// here. The All case below yields just the origin cell, so board-wide targeting only
			// happens through Filter, which handles All before reaching this switch.
			switch (range)
			{
				case CellRange.SameCell:
					return GetSameCellRangeLocations(location, direction, filter);
				case CellRange.Front:
					return GetFrontRangeLocations(location, direction, filter);
				case CellRange.Front2:
					return GetFront2RangeLocations(location, direction, filter);
				case CellRange.Front2P:
					return GetFront2PRangeLocations(location, direction, filter);
				case CellRange.Front3:
					return GetFront3RangeLocations(location, direction, filter);
				case CellRange.Front3P:
					return GetFront3PRangeLocations(location, direction, filter);
				case CellRange.Front4:
					return GetFront4RangeLocations(location, direction, filter);
				case CellRange.Front4P:
					return GetFront4PRangeLocations(location, direction, filter);
				case CellRange.FrontWide:
					return GetFrontWideRangeLocations(location, direction, filter);
				case CellRange.FrontAndBack:
					return GetFrontAndBackRangeLocations(location, direction, filter);
				case CellRange.FrontAndSide:
					return GetFrontAndSideRangeLocations(location, direction, filter);
				case CellRange.Front2Wide:
					return GetFront2WideRangeLocations(location, direction, filter);
				case CellRange.Around:
					return GetAroundRangeLocations(location, direction, filter);
				case CellRange.X3_Front:
					return GetX3FrontRangeLocations(location, direction, filter);
				case CellRange.X3_RandomFront:
					return GetX3RandomFrontRangeLocations(location, direction, filter);
				case CellRange.X3_FnB:
					return GetX3FnBRangeLocations(location, direction, filter);
				case CellRange.X3_FnS:
					return GetX3FnSRangeLocations(location, direction, filter);
				case CellRange.X3_Around:
					return GetX3AroundRangeLocations(location, direction, filter);
				case CellRange.All:
					return GetAllRangeLocations(location, direction, filter);
			}
			// A CellRange value without a case above yields an empty sequence rather than
			// throwing.
			return Utility.Empty<Location>();
		}

		/// <summary>
		/// 同マスを返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetSameCellRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// Only the origin cell is returned; the direction and filter have no effect on the
			// result.
			yield return location;
		}

		/// <summary>
		/// 前マスを返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetFrontRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// A single cell, one AddDirection step ahead of the origin.
			yield return Location.AddDirection(location, direction);
		}

		/// <summary>
		/// 前2を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetFront2RangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			var gameMan = GameManager.Instance;
			var front1 = Location.AddDirection(location, direction);
			// Only units accepted by filter count as blocking, so a cell occupied solely by units
			// the attacker cannot target is treated as empty.
			IEnumerable<Unit> frontUnits = gameMan.GetUnitsByLocation(front1).Where(filter);
			// Exactly one cell is yielded: the near cell when it holds a matching unit, otherwise
			// the cell two steps ahead. For example, an attackable unit directly ahead gives that
			// cell. An empty first cell gives the second cell even if it is empty too, and Filter
			// then drops it.
			if (frontUnits.IsEmpty())
			{
				yield return Location.AddDirection(front1, direction);
			}
			else
			{
				yield return front1;
			}
		}

		/// <summary>
		/// 前2を返す（貫通）
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetFront2PRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// Piercing variant: both cells ahead are yielded unconditionally, so every target on
			// either cell is in range.
			var front1 = Location.AddDirection(location, direction);
			yield return front1;
			yield return Location.AddDirection(front1, direction);
		}

		/// <summary>
		/// 前3を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetFront3RangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			var gameMan = GameManager.Instance;
			// Walks up to three steps ahead, yields only the first cell holding a unit accepted by
			// filter, then stops. For example, matching units on steps 2 and 3 give step 2 alone,
			// and no match within three steps gives an empty sequence. Unlike Front2, an empty far
			// cell is never yielded.
			for (int i = 0; i < 3; i++)
			{
				// Reassigns the parameter, which is the iterator's own copy, so each pass moves
				// one step further from the origin.
				location = Location.AddDirection(location, direction);
				IEnumerable<Unit> frontUnits = gameMan.GetUnitsByLocation(location).Where(filter);
				if (!frontUnits.IsEmpty())
				{
					yield return location;
					break;
				}
			}
		}

		/// <summary>
		/// 前3を返す（貫通）
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetFront3PRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// Piercing variant: the three cells ahead, nearest first, with no occupancy check.
			var front1 = Location.AddDirection(location, direction);
			var front2 = Location.AddDirection(front1, direction);
			yield return front1;
			yield return front2;
			yield return Location.AddDirection(front2, direction);
		}

		/// <summary>
		/// 前4を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetFront4RangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			var gameMan = GameManager.Instance;
			// Same first-hit walk as Front3 but over four steps; at most one cell is yielded, and
			// none when all four hold no matching unit.
			for (int i = 0; i < 4; i++)
			{
				location = Location.AddDirection(location, direction);
				IEnumerable<Unit> frontUnits = gameMan.GetUnitsByLocation(location).Where(filter);
				if (!frontUnits.IsEmpty())
				{
					yield return location;
					break;
				}
			}
		}

		/// <summary>
		/// 前4を返す（貫通）
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetFront4PRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// Piercing variant: all four cells ahead, nearest first, yielded unconditionally.
			var front1 = Location.AddDirection(location, direction);
			var front2 = Location.AddDirection(front1, direction);
			var front3 = Location.AddDirection(front2, direction);
			yield return front1;
			yield return front2;
			yield return front3;
			yield return Location.AddDirection(front3, direction);
		}

		/// <summary>
		/// 前幅を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetFrontWideRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// frontC is the cell straight ahead. The yielded row is its RotateCCW neighbour,
			// frontC itself and its RotateCW neighbour: three cells side by side in front, not
			// beside the origin.
			var frontC = Location.AddDirection(location, direction);
			yield return Location.AddDirection(frontC, direction.RotateCCW());
			yield return frontC;
			yield return Location.AddDirection(frontC, direction.RotateCW());
		}

		/// <summary>
		/// 前後を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetFrontAndBackRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// The cell ahead, then the cell behind via the reversed direction; the sides are not
			// included.
			yield return Location.AddDirection(location, direction);
			yield return Location.AddDirection(location, direction.Reverse());
		}

		/// <summary>
		/// 前横を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetFrontAndSideRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// The cell ahead, followed by the neighbours on the RotateCW and RotateCCW sides of
			// the origin; the cell behind is excluded.
			yield return Location.AddDirection(location, direction);
			yield return Location.AddDirection(location, direction.RotateCW());
			yield return Location.AddDirection(location, direction.RotateCCW());
		}

		/// <summary>
		/// 前2幅を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetFront2WideRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			var gameMan = GameManager.Instance;

			// Three lanes are resolved independently, each with the Front2 rule: the near cell if
			// it holds a unit accepted by filter, otherwise the cell one more step along
			// direction. Exactly three cells are always yielded, one per lane.
			var front1 = Location.AddDirection(location, direction);
			IEnumerable<Unit> frontUnits = gameMan.GetUnitsByLocation(front1).Where(filter);
			if (frontUnits.IsEmpty())
			{
				yield return Location.AddDirection(front1, direction);
			}
			else
			{
				yield return front1;
			}

			// RotateCW lane: the near cell sits beside front1, and its far cell is one step
			// further along direction. For example, an attackable unit beside front1 pins this
			// lane to that cell, while an empty cell moves the lane forward one row.
			var frontR = Location.AddDirection(front1, direction.RotateCW());
			frontUnits = gameMan.GetUnitsByLocation(frontR).Where(filter);
			if (frontUnits.IsEmpty())
			{
				yield return Location.AddDirection(frontR, direction);
			}
			else
			{
				yield return frontR;
			}

			// RotateCCW lane, resolved the same way from the cell on the other side of front1.
			var frontL = Location.AddDirection(front1, direction.RotateCCW());
			frontUnits = gameMan.GetUnitsByLocation(frontL).Where(filter);
			if (frontUnits.IsEmpty())
			{
				yield return Location.AddDirection(frontL, direction);
			}
			else
			{
				yield return frontL;
			}
		}

		/// <summary>
		/// 全周囲を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetAroundRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// All four neighbours of the origin, in the order front, RotateCW side, RotateCCW
			// side, back; no diagonal cells are produced.
			yield return Location.AddDirection(location, direction);
			yield return Location.AddDirection(location, direction.RotateCW());
			yield return Location.AddDirection(location, direction.RotateCCW());
			yield return Location.AddDirection(location, direction.Reverse());
		}

		/// <summary>
		/// 前3を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetX3FrontRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// front is only a stepping stone. The yielded cells form a row of three centred on
			// front2, two steps ahead, so the cell directly in front of the origin is outside this
			// range.
			var front = Location.AddDirection(location, direction);
			var front2 = Location.AddDirection(front, direction);
			yield return Location.AddDirection(front2, direction.RotateCCW());
			yield return front2;
			yield return Location.AddDirection(front2, direction.RotateCW());
		}

		/// <summary>
		/// 前3 ランダム を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetX3RandomFrontRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// Yields the same row of three cells centred two steps ahead, in the same order, as
			// X3_Front.
			var front = Location.AddDirection(location, direction);
			var front2 = Location.AddDirection(front, direction);
			yield return Location.AddDirection(front2, direction.RotateCCW());
			yield return front2;
			yield return Location.AddDirection(front2, direction.RotateCW());
		}

		/// <summary>
		/// 前後3を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetX3FnBRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// Adds a mirrored row behind the origin. back2 is two steps the other way, and its row
			// uses the same RotateCCW-then-RotateCW order as the front row, giving six cells, none
			// of them adjacent to the origin.
			var front = Location.AddDirection(location, direction);
			var front2 = Location.AddDirection(front, direction);
			var back = Location.AddDirection(location, direction.Reverse());
			var back2 = Location.AddDirection(back, direction.Reverse());
			yield return Location.AddDirection(front2, direction.RotateCCW());
			yield return front2;
			yield return Location.AddDirection(front2, direction.RotateCW());
			yield return Location.AddDirection(back2, direction.RotateCCW());
			yield return back2;
			yield return Location.AddDirection(back2, direction.RotateCW());
		}

		/// <summary>
		/// 前横3を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetX3FnSRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// Three rows of three: the front row centred on front2, plus rows centred two steps
			// out on the RotateCW and RotateCCW sides. The side rows run parallel to direction
			// (one step ahead, centre, one step back), so each row lies across the line from the
			// origin to its centre; nine cells in all.
			var front = Location.AddDirection(location, direction);
			var front2 = Location.AddDirection(front, direction);
			var right = Location.AddDirection(location, direction.RotateCW());
			var right2 = Location.AddDirection(right, direction.RotateCW());
			var left = Location.AddDirection(location, direction.RotateCCW());
			var left2 = Location.AddDirection(left, direction.RotateCCW());
			yield return Location.AddDirection(front2, direction.RotateCCW());
			yield return front2;
			yield return Location.AddDirection(front2, direction.RotateCW());
			yield return Location.AddDirection(right2, direction);
			yield return right2;
			yield return Location.AddDirection(right2, direction.Reverse());
			yield return Location.AddDirection(left2, direction);
			yield return left2;
			yield return Location.AddDirection(left2, direction.Reverse());
		}

		/// <summary>
		/// 周囲3を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetX3AroundRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// The X3_FnS rows plus the back row centred on back2: four rows of three centred two
			// steps out on every side, twelve cells in all, with the cells next to the origin not
			// included.
			var front = Location.AddDirection(location, direction);
			var front2 = Location.AddDirection(front, direction);
			var right = Location.AddDirection(location, direction.RotateCW());
			var right2 = Location.AddDirection(right, direction.RotateCW());
			var left = Location.AddDirection(location, direction.RotateCCW());
			var left2 = Location.AddDirection(left, direction.RotateCCW());
			var back = Location.AddDirection(location, direction.Reverse());
			var back2 = Location.AddDirection(back, direction.Reverse());
			yield return Location.AddDirection(front2, direction.RotateCCW());
			yield return front2;
			yield return Location.AddDirection(front2, direction.RotateCW());
			yield return Location.AddDirection(right2, direction);
			yield return right2;
			yield return Location.AddDirection(right2, direction.Reverse());
			yield return Location.AddDirection(left2, direction);
			yield return left2;
			yield return Location.AddDirection(left2, direction.Reverse());
			yield return Location.AddDirection(back2, direction.RotateCCW());
			yield return back2;
			yield return Location.AddDirection(back2, direction.RotateCW());
		}

		/// <summary>
		/// 全体を返す
		/// </summary>
		/// <param name="location"></param>
		/// <param name="direction"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		private static IEnumerable<Location> GetAllRangeLocations(Location location, Direction direction, System.Func<Unit, bool> filter)
		{
			// Only the origin cell; the board-wide All behaviour lives in Filter, which never
			// reaches this method for All.
			yield return location;
		}
	}
}
