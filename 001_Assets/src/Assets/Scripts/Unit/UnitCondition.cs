using UnityEngine;

namespace Forest
{
	/// <summary>
	/// ユニットの状態 (状態異常とバフ) の基底クラス.
	/// 付加された回数 (チャージ数) が持ち主の耐性を超えると発動し, 効果時間が過ぎると終わる.
	/// </summary>
	public abstract class UnitCondition
	{
		private Unit owner;
		private float tickTimer;

		protected UnitCondition(Unit owner, int chargeCount, float time, int level)
		{
			this.owner = owner;
			this.ChargeCount = chargeCount;
			this.RemainingTime = time;
			this.Level = level;
		}

		/// <summary>
		/// 持ち主.
		/// </summary>
		public Unit Owner {
			get { return owner; }
		}

		/// <summary>
		/// 種類.
		/// </summary>
		public abstract ConditionKind Kind { get; }

		/// <summary>
		/// 相反の状態異常.
		/// </summary>
		public virtual ConditionKind? InverseCondition {
			get { return null; }
		}

		/// <summary>
		/// 良い状態かどうか.
		/// </summary>
		public virtual bool IsPositive {
			get { return false; }
		}

		public int Level { get; set; }

		public int ChargeCount { get; set; }

		/// <summary>
		/// 残りの効果時間 (秒).
		/// </summary>
		public float RemainingTime { get; set; }

		/// <summary>
		/// 持ち主の耐性 (UnitGeneration.Resistance). チャージ数がこれを超えると発動する.
		/// </summary>
		public int Resistance {
			get {
				var resistance = owner.Generation.Resistance;
				return resistance != null && (int)Kind < resistance.Length ? resistance[(int)Kind] : 0;
			}
		}

		/// <summary>
		/// チャージ中 (まだ発動していない) かどうか.
		/// </summary>
		public bool IsCharging {
			get { return ChargeCount <= Resistance; }
		}

		/// <summary>
		/// 効果を発揮しているかどうか.
		/// </summary>
		public bool IsActive {
			get { return !IsCharging && RemainingTime > 0f; }
		}

		/// <summary>
		/// 効果時間が終わったかどうか.
		/// </summary>
		public bool IsFinished {
			get { return !IsCharging && RemainingTime <= 0f; }
		}

		public virtual bool ForbidsAttacking {
			get { return false; }
		}

		public virtual bool ForbidsTurning {
			get { return false; }
		}

		public virtual bool ForbidsWalking {
			get { return false; }
		}

		public virtual bool ForbidsSliding {
			get { return false; }
		}

		/// <summary>
		/// 持ち主が攻撃したときの補正後のダメージを返します.
		/// </summary>
		public virtual int AdjustAttackDamage(Unit attacker, Unit defender, int damage) {
			return damage;
		}

		/// <summary>
		/// 持ち主が攻撃されたときの補正後のダメージを返します.
		/// </summary>
		public virtual int AdjustDefenceDamage(Unit attacker, Unit defender, int damage) {
			return damage;
		}

		/// <summary>
		/// 持ち主のステータスを補正します.
		/// </summary>
		public virtual void AdjustStatus(ref UnitStatus status) {
		}

		/// <summary>
		/// 効果時間を進めます. 発動中は 1 秒ごとに <see cref="OnTick"/> を呼びます.
		/// </summary>
		public void Update() {
			if (!IsActive) {
				return;
			}
			var deltaTime = Mathf.Min(Time.deltaTime, RemainingTime);
			RemainingTime -= deltaTime;
			tickTimer += deltaTime;
			if (tickTimer >= 1f) {
				tickTimer -= 1f;
				OnTick();
			}
		}

		/// <summary>
		/// 発動中に 1 秒ごとに呼ばれます.
		/// </summary>
		protected virtual void OnTick() {
		}

		/// <summary>
		/// 攻撃データ <paramref name="attackSymbol"/> の威力 × レベルのスリップダメージを持ち主に与えます.
		/// </summary>
		protected void DealSlipDamage(string attackSymbol) {
			var attack = PropertyManager.Instance.AttackPropertySheet.Records[attackSymbol];
			owner.Damage(null, attack, attack.power * Level);
		}
	}
}
