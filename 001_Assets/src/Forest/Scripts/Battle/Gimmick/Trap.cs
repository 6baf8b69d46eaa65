/*
 * A unit built by an owner unit. While being built it has 1 max HP and is damaged by that amount
 * if the owner moves or becomes inactive. Once progress reaches the property's cost, status is
 * recalculated and HP refilled. After that, each frame runs an Update_ method looked up by
 * reflection from the property's script name. Category checks are delegated to the owner.
 * Attack-once traps record where each unit was hit, so a unit is hit again only after it moves,
 * and a departing unit costs the trap 1 HP. Other traps take 1 damage per hit when durability is
 * set.
 */
using Priratix;
using System;
using System.Linq;
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;

namespace Forest
{
    /// <summary>
    /// トラップ.
    /// </summary>
    public class Trap : Unit
    {
        /// <summary>
        /// A shared argument array reused for every invoke of the parameterless Update_ methods.
        /// </summary>
        private static object[] s_emptyParams = {};

        /// <summary>
        /// Compared against trapProp.cost by IsBuilding, so a cost of 1 or less counts as built
        /// immediately.
        /// </summary>
        private int buildProgress = 1;
        private Unit ownerUnit;
        private MethodInfo methodCache;
        private TrapProperty trapProp;
        /// <summary>
        /// Maps each unit hit by an attack-once trap to its location at that hit. It exists only
        /// when atkOnce is set.
        /// </summary>
        private Dictionary<Unit, Priratix.Location> targetUnits;
        /// <summary>
        /// The owner's location at construction; while building, any difference from it damages the
        /// trap.
        /// </summary>
        private Priratix.Location prevOwnerLoc;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="ownerUnit">罠オーナーユニット.</param>
        public Trap(Unit ownerUnit)
        {
            this.ownerUnit = ownerUnit;
            this.prevOwnerLoc = ownerUnit.Location;

            if (this.ownerUnit != null)
            {
	            this.ownerUnit.OnBuildTrap(this);
            }
        }

        ////////////////////////////////////////////////////////////////
        #region G/S

        [DebugEntity(Caption = "オーナーユニット", Order = 1000000, Separate = true)]
        public Unit OwnerUnit
        {
            get { return ownerUnit; }
            set { ownerUnit = value; }
        }
        [DebugEntity(Caption = "トラッププロパティ", Order = 1000100)]
        public TrapProperty TrapProperty
        {
            get { return trapProp; }
            set
            {
                trapProp = value;
                this.UpdateMethodCache();
            }
        }

        [DebugEntity(Caption = "建設進捗度合", Order = 1000100)]
        public int BuildingProgress
        {
            get { return buildProgress; }
            set
            {
                var lastBuilding = IsBuilding;
                // For example, with cost 5, a value of 7 becomes 5, which ends building.
                buildProgress = Priratix.Utility.Clamp(value, 0, trapProp.cost);
                // Runs only on a change between building and built, in either direction.
                if (lastBuilding != IsBuilding)
                {
                    // ゲーム時間の駒送り再開の為にCalculateStatus()は再呼び出し.
                    CalculateStatus();
                    // 建設が終わったらUnitStatus.MaxHp分だけ回復.
                    Hp = Status.MaxHp;
                }
            }
        }

        /// <summary>
        /// 建設途中であるか.
        /// </summary>
        [DebugEntity(Caption = "建設途中", Order = 1000200)]
        public bool IsBuilding
        {
            get { return buildProgress < trapProp.cost; }
        }

        #endregion G/S

        public override void Update()
        {
	        if (IsBuilding)
	        {
				// Deals damage equal to MaxHp, which is 1 while building.
				if (this.prevOwnerLoc != this.ownerUnit.Location || !this.ownerUnit.IsActive)
				{
                    Damage(this.ownerUnit, null, this.Status.MaxHp);
                }
				// While building, base.Update and the script method are both skipped.
				return;
            }
            base.Update();
            if (methodCache != null)
            {
                methodCache.Invoke(this, s_emptyParams);
            }
			if (targetUnits != null)
			{
		        // A unit counts as leaving if it is off its recorded hit location or inactive. The
		        // ToArray copy lets the removals run without modifying the dictionary while the
		        // lazy query still enumerates it.
		        var leaveUnits = targetUnits.Where(p => p.Key.Location != p.Value || !p.Key.IsActive).Select(p => p.Key);
		        if (!leaveUnits.IsEmpty())
				{
		            var leaveArr = leaveUnits.ToArray();
					foreach (var unit in leaveArr)
					{
						targetUnits.Remove(unit);
					}
		            // One damage per frame in which any unit left, however many left. A durability
		            // of 0 exempts the trap.
		            if (trapProp.durability > 0){
                        Damage(null, null, 1);
                    }
				}
			}
        }

        public override bool TestUnitCategory(Unit unit, UnitCategoryMask category)
        {
            // オーナーユニットの判定に委ねる.
	        return ownerUnit.TestUnitCategory(unit, category);
        }

        protected override void UpdateConditions()
        {
            this.Conditions.Clear(); // 親の処理を全部外す.

        	base.UpdateConditions();
        }

        protected override UnitStatus AdjustStatus(UnitStatus baseStatus)
        {
            var status = base.AdjustStatus(baseStatus);

            // With a durability of 0, a built trap keeps the MaxHp from the base status.
            if (trapProp == null || IsBuilding)
            {
                status.MaxHp = 1;
                status.ColliderHeight = CellHeight.Ground;
            }
            else if (trapProp != null && trapProp.durability > 0)
            {
                status.MaxHp = trapProp.durability;
            }

            return status;
        }

        protected override bool OnBeginAttack(IEnumerable<Priratix.Location> locations)
        {
            if (!base.OnBeginAttack(locations))
            {
	            return false;
            }

            // 攻撃可能対象が一人でも認められればtrue、すべて認められなければfalse.
	        if (!this.trapProp.atkOnce)
	        {
	            return true; // 毎回攻撃する罠であれば、対象に関係なくtrue.
	        }
            // For attack-once traps, the attack begins only if some unit at the locations passes
            // TestAttackTarget and VerifyAttack with recording off.
            foreach (var location in locations)
            {
		        var units = GameManager.Instance.GetUnitsByLocation(location);
                foreach (var unit in units)
                {
	                if (TestAttackTarget(unit) && VerifyAttack(unit, false))
	                {
				        return true; // もし攻撃して良い対象がいれば即true.
	                }
                }
            }
            return false; // 攻撃して良い対象がいなければfalse.
        }

		protected override bool OnAttack(Unit target)
		{
			// 攻撃して良い対象かそうでないかのチェック.
		    if (!this.trapProp.atkOnce)
		    {
				// A repeating trap pays 1 HP per hit when durability is set.
				if (trapProp.durability > 0)
				{
                    this.Damage(null, null, 1);
                }
		        return true;
		    }
			// With update on, this records the target's current location for later hits.
			return VerifyAttack(target, true);
		}

		private bool VerifyAttack(Unit target, bool update)
		{
			// 攻撃して良い対象かどうかのチェックロジックここから.

			Priratix.Location usedLocation;
			// A target already hit is refused while it stays put. For example, a unit hit on one
			// cell that steps to another is eligible again, and the new cell is stored.
			if (targetUnits.TryGetValue(target, out usedLocation))
			{
				if (target.Location == usedLocation) return false;

				if (update)
				{
					targetUnits[target] = target.Location;
				}
				return true;

			}
			else
			{
				if (update)
				{
					targetUnits.Add(target, target.Location);
				}
				return true;
			}
		}

        private void UpdateMethodCache()
        {
            if (trapProp == null || string.IsNullOrEmpty(trapProp.script))
            {
                methodCache = null;
            }
            else
            {
                // Searches the runtime type for a public or non-public instance method, so a
                // subclass can supply it. A missing method throws.
                methodCache = GetType().GetMethod("Update_" + trapProp.script, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (methodCache == null)
                {
                    throw new System.InvalidOperationException("Update_" + trapProp.script + "() メソッドが見つかりません.");
                }
            }
            // 攻撃可否に関するデータを作成.

            if (trapProp != null && trapProp.atkOnce)
		    {
				// Each assignment of an attack-once property starts an empty record, dropping
				// earlier hits.
				targetUnits = new Dictionary<Unit, Priratix.Location>();
		    }
			// Recalculated because AdjustStatus reads trapProp for MaxHp and the building state.
			CalculateStatus();
        }
    }
}
