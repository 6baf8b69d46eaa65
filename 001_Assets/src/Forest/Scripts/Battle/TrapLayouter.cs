/*
 * Builds traps around the party. Each non-null, active member gets at most one horizontal trap,
 * chosen by the sign of its X, and at most one vertical trap, chosen by the sign of its Y; a
 * coordinate of zero gives no trap on that axis. BuildTrap creates each trap from the member's
 * generation data and pushes it outward.
 */
using UnityEngine;
using System.Collections.Generic;
using Priratix;

namespace Forest
{
	/// <summary>
	/// トラップセルを配置する
	/// </summary>
	public static class TrapLayouter
	{
		/// <summary>
		/// 指定パーティメンバーのセルに沿ったトラップを配置する
		/// </summary>
		/// <returns></returns>
		public static IEnumerable<Trap> Layout(Party party)
		{
			// 各パーティメンバーに対し、左右と上下にトラップを設置する

			LinkedList<Trap> result = new LinkedList<Trap>();

			foreach (var member in party.Members)
			{
				if (member == null || !member.IsActive)
				{
					continue;
				}

				Trap trap = null;

				// 左右
				if (member.Location.X < 0)
				{
					trap = BuildTrap(member, Direction.Left);
				}
				else if (member.Location.X > 0)
				{
					trap = BuildTrap(member, Direction.Right);
				}
				if (trap != null)
				{
					result.AddLast(trap);
				}

				trap = null;

				// 上下
				if (member.Location.Y < 0)
				{
					trap = BuildTrap(member, Direction.Up);
				}
				else if (member.Location.Y > 0)
				{
					trap = BuildTrap(member, Direction.Down);
				}
				if (trap != null)
				{
					result.AddLast(trap);
				}
			}

			return result;
		}

		/// <summary>
		/// メンバー情報から、指定方向のトラップを構築する
		/// </summary>
		/// <param name="member"></param>
		/// <param name="dir"></param>
		/// <returns></returns>
		private static Trap BuildTrap(PlayerCharacter member, Direction dir)
		{
			var generation = member.Generation;
			var trapProperty = generation.Trap;
			// Members whose generation has no trap data, or whose trap data has no unit, get no
			// trap, and Layout skips the null.
			if (trapProperty == null || trapProperty.Unit == null)
			{
				return null;
			}

			var trap = new Trap(member);
			trap.Property = trapProperty.Unit;
			trap.TrapProperty = trapProperty;
			trap.Level = member.Level;
			trap.Hp = trap.Status.MaxHp;
			trap.Location = member.Location;
			trap.Direction = dir;
			// The trap starts on the member's cell and moves distance steps in dir; for example,
			// distance 2 with dir Left puts it two AddDirection steps left. A distance of zero or
			// less leaves it on the member's cell.
			for (var i = 0; i < trapProperty.distance; i++)
			{
				trap.Location = Location.AddDirection(trap.Location, dir);
			}
			return trap;
		}
	}

}
