using UnityEngine;

namespace Forest
{
	/// <summary>
	/// ユニットステータス
	/// </summary>
	public struct UnitStatus
	{
		/// <summary>
		/// HP上限
		/// </summary>
		public int MaxHp
		{
			// UnitStatus is a struct, so each assignment or return makes a copy. Setting a
			// property on a copy returned by another property or method leaves the original
			// unchanged. A default UnitStatus holds zero for every number, false for ExtraMode and
			// the default of each other field type.
			set { this.maxHp = value; }
			get { return this.maxHp; }
		}

		/// <summary>
		/// 物理 攻撃力
		/// </summary>
		public int Atk
		{
			set { this.atk = value; }
			get { return this.atk; }
		}

		/// <summary>
		/// 物理 防御力
		/// </summary>
		public int Def
		{
			set { this.def = value; }
			get { return this.def; }
		}

		/// <summary>
		/// 魔法 防御力
		/// </summary>
		public int MDef
		{
			set { this.mdef = value; }
			get { return this.mdef; }
		}

		/// <summary>
		/// 攻撃間隔
		/// </summary>
		public float AtkSpan
		{
			// Setters store values as given, with no range check. Negative HP or a zero span is
			// kept.
			set { this.atkSpan = value; }
			get { return this.atkSpan; }
		}

		/// <summary>
		/// 移動速度
		/// </summary>
		public float Speed
		{
			set { this.speed = value; }
			get { return this.speed; }
		}

		/// <summary>
		/// 攻撃対象種類
		/// </summary>
		public UnitCategoryMask AttackTarget
		{
			set { this.target = value; }
			get { return this.target; }
		}

		/// <summary>
		/// 攻撃範囲
		/// </summary>
		public CellRange AttackRange
		{
			set { this.range = value; }
			get { return this.range; }
		}

		/// <summary>
		/// 攻撃対象となる高さ
		/// </summary>
		public CellHeight AttackHeight
		{
			set { this.height = value; }
			get { return this.height; }
		}

		/// <summary>
		/// 攻撃対象の優先順位
		/// </summary>
		public AttackPrioritizeMethod AttackPrioritizeMethod
		{
			set { this.atkPrioritize = value; }
			get { return this.atkPrioritize; }
		}

		/// <summary>
		/// 攻撃タイプ（物理/魔法）
		/// </summary>
		public AttackProperty AttackType
		{
			set { this.atkType = value; }
			get { return this.atkType; }
		}

		/// <summary>
		/// 接触判定対象の高さ
		/// </summary>
		public CellHeight ColliderHeight
		{
			set { this.collision = value; }
			get { return this.collision; }
		}

		/// <summary>
		/// エクストラモードかどうか
		/// </summary>
		public bool ExtraMode
		{
			set { this.extra = value; }
			get { return this.extra; }
		}

		// 変数
		private int maxHp;
		private int atk;
		private int def;
		private int mdef;
		private float atkSpan;
		private float speed;
		private UnitCategoryMask target;	// 攻撃対象
		private CellRange range;	// 攻撃範囲
		private CellHeight height;	// 攻撃高さ
		private AttackPrioritizeMethod atkPrioritize;	// 攻撃対象優先順位
		private AttackProperty atkType;	// 攻撃タイプ
		/// <summary>
		/// This is kept apart from height. Both are CellHeight, but height picks attack targets and
		/// collision sets the contact height.
		/// </summary>
		private CellHeight collision; // 接触判定対象の高さ
		private bool extra; // エクストラモードかどうか
	}

}
