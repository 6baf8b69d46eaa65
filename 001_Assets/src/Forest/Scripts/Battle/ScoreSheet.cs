/*
 * Records one battle's outcome and computes its rewards by comparing a snapshot taken at
 * construction with live user data. The constructor copies each party slot's UnitInfo into a
 * UnitScoreData and builds prevClearInfo from the stage's LevelClearInfo for this difficulty.
 * CurrentClearInfo and UnitScoreData.CurrentUnit instead read UserDataManager on each access.
 * Result, StarMask, JoinedUnit and ApMaxUp are set through their setters after construction.
 * Treasure and jem rewards count only star bits that are set now but were clear in the snapshot,
 * so they reflect this battle only once the stored clear info has been updated.
 */
using UnityEngine;

namespace Forest
{
	/// <summary>
	/// スコアシート
	/// </summary>
	public class ScoreSheet
	{
		/// <summary>
		/// 現在のクリア情報
		/// </summary>
		[Priratix.DebugEntity(Caption = "現在のクリア情報", Order = 500, Separate = true)]
		public LevelClearInfo CurrentClearInfo
		{
			get
			{
				// Read live on every access rather than cached, so it reflects any change to the
				// stored clear info made after construction.
				return UserDataManager.Instance.StageClearInfos[level.symbol].GetLevelClearInfo(difficulty);
			}
		}

		/// <summary>
		/// 以前のクリア情報
		/// </summary>
		[Priratix.DebugEntity(Caption = "以前のクリア情報", Order = 600)]
		public LevelClearInfo PreviousClearInfo
		{
			get
			{
				return this.prevClearInfo;
			}
		}


		/// <summary>
		/// チャプターNo
		/// </summary>
		[Priratix.DebugEntity(Caption = "チャプターNo", Order = 100)]
		public int ChapterNo
		{
			get { return this.chapterNo; }
		}

		/// <summary>
		/// レベル情報
		/// </summary>
		[Priratix.DebugEntity(Caption = "レベル情報", Order = 200)]
		public QuestProperty Level
		{
			get { return this.level; }
		}

		/// <summary>
		/// 難易度
		/// </summary>
		[Priratix.DebugEntity(Caption = "難易度", Order = 300)]
		public Difficulty Difficulty
		{
			get { return this.difficulty; }
		}

		/// <summary>
		/// ノマドキャラバンのインデックス
		/// </summary>
		public int CaptureIndex
		{
			get { return this.captureIndex; }
		}

		/// <summary>
		/// EXPブースト
		/// </summary>
		[Priratix.DebugEntity(Caption = "EXPブースト", Order=400)]
		public bool ExpBoostIsEnabled
		{
			get { return this.expBoost; }
		}
		/// <summary>
		/// EXPブースト
		/// </summary>
		[Priratix.DebugEntity(Caption = "ログボEXPブースト", Order = 410)]
		public bool BonusBoostIsEnabled
		{
			get { return this.bonusBoost; }
		}

		/// <summary>
		/// 結果
		/// </summary>
		[Priratix.DebugEntity(Caption = "結果", Order = 1000, Separate = true)]
		public GameResult Result
		{
			set { this.result = value; }
			get { return this.result; }
		}

		/// <summary>
		/// 星マスク
		/// </summary>
		[Priratix.DebugEntity(Caption = "星マスク", Order = 1050)]
		public int StarMask
		{
			set { this.starMask = value; }
			get { return this.starMask; }
		}

		/// <summary>
		/// 勧誘成功ユニット
		/// </summary>
		[Priratix.DebugEntity(Caption = "獲得ユニット", Order = 1100)]
		public UnitInfo JoinedUnit
		{
			set { this.joinUnit = value; }
			get { return this.joinUnit; }
		}

		/// <summary>
		/// ☆3報酬ユニット
		/// </summary>
		[Priratix.DebugEntity(Caption = "☆3 報酬ユニット", Order = 1200)]
		public UnitInfo TreasureUnit
		{
			get
			{
				// When the treasure unit was already at Awakeness 5 or more at construction, no
				// unit is handed out; TreasureIsExchanged and TreasureJems report the substitute
				// instead.
				if (treasureAwakeLimited)
				{
					return null;
				}
				return TreasureUnit_internal;
			}
		}

		/// <summary>
		/// 報酬ユニットのジェム変換
		/// </summary>
		[Priratix.DebugEntity(Caption = "報酬ユニットのジェム変換", Order = 460)]
		public bool TreasureIsExchanged
		{
			get
			{
				// True only when the third-star treasure was earned in this battle and the unit
				// was already at Awakeness 5 or more.
				return TreasureUnit_internal != null && treasureAwakeLimited;
			}
		}

		/// <summary>
		/// ☆3報酬ユニット
		/// </summary>
		private UnitInfo TreasureUnit_internal
		{
			get
			{
				// 勝利していないなら返さない
				if (this.Result != GameResult.Win)
				{
					return null;
				}

				var clearInfo = this.CurrentClearInfo;
				// Bit value 4 is the third star (bit index 2). The treasure counts only when that
				// bit is set in the live clear info but was clear in the snapshot, so replaying an
				// already three-starred level yields nothing.
				if ((clearInfo.StarMask & 4) != 0 && (this.prevClearInfo.StarMask & 4) == 0)
				{
					var unitProperty = this.level.Treasure;
					UnitInfo unitInfo;
					// Null when the level has no treasure, or when the user data has no entry
					// under the treasure's symbol.
					if (unitProperty != null && UserDataManager.Instance.Units.TryGetValue(unitProperty.symbol, out unitInfo))
					{
						return unitInfo;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// 報酬ジェム数
		/// </summary>
		[Priratix.DebugEntity(Caption = "報酬ジェム数", Order = 1300)]
		public int TreasureJems
		{
			get
			{
				if (this.result != GameResult.Win)
				{
					return 0;
				}
				var clearInfo = this.CurrentClearInfo;

				var jemArray = this.level.jems;
				var jemSum = 0;
				// Each of the three star bits awards jems[i] only when it is newly set. For
				// example, a previous mask of 1, a current mask of 7 and jems {5, 10, 20} give 10
				// + 20 = 30, plus 10 more if the treasure was exchanged, for 40.
				for (int i = 0; i < 3; i++)
				{
					if ((clearInfo.StarMask & (1 << i)) != 0 && (this.prevClearInfo.StarMask & (1 << i)) == 0)
					{
						jemSum += jemArray[i];
						if (i == 2 && this.TreasureIsExchanged)
						{
							jemSum += 10;
						}
					}
				}
				return jemSum;
			}
		}

		/// <summary>
		/// AP最大値増加
		/// </summary>
		[Priratix.DebugEntity(Caption = "AP最大値増加", Order = 1400)]
		public bool ApMaxUp
		{
			set { this.apMaxUp = value; }
			get { return this.apMaxUp; }
		}

		/// <summary>
		/// ユニット情報
		/// </summary>
		[Priratix.DebugEntity(Caption = "ユニット情報", Order = 2000, Separate = true)]
		public UnitScoreData[] Units
		{
			get { return units; }
		}

		public override string ToString()
		{
			return this.GetType().Name + ": " + this.result;
		}

		private int chapterNo;                  // チャプターNo
		private QuestProperty level;        // レベル
		private Difficulty difficulty;
		private int captureIndex;
		private bool expBoost;
		private bool bonusBoost;
		private bool treasureAwakeLimited;
		private bool apMaxUp;                   // AP最大値 ふーやみのひみつ
		private GameResult result;              // 結果
		private int starMask;
		private UnitInfo joinUnit;              // 勧誘に成功したユニット

		private LevelClearInfo prevClearInfo;	// 一つ前のクリア情報

		/// <summary>
		/// Sized to Party.NumberOfMembers. The constructor fills every slot, using an empty
		/// UnitScoreData for vacant ones, so no entry is left null.
		/// </summary>
		private UnitScoreData[] units = new UnitScoreData[Party.NumberOfMembers];	// ユニット情報

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="party"></param>
		public ScoreSheet(Party party, int chapterNo, QuestProperty level, Difficulty difficulty, int captureIndex, bool expBoost, bool bonusBoost)
		{
			this.chapterNo = chapterNo;
			this.level = level;
			this.difficulty = difficulty;
			this.captureIndex = captureIndex;
			this.expBoost = expBoost;
			this.bonusBoost = bonusBoost;

			// ユニット情報
			for (var i = 0; i < Party.NumberOfMembers; i++)
			{
				var member = party.Members[i];
				if (member != null)
				{
					// UnitScoreData keeps a UnitInfo built from this stored one, holding the
					// member's pre-battle state for later comparison with CurrentUnit.
					var unit = UserDataManager.Instance.Units[member.Property.symbol];
					this.units[i] = new UnitScoreData(unit);
				}
				else
				{
					this.units[i] = new UnitScoreData(null);
				}
			}

			// クリア情報
			var prevClearInfo = UserDataManager.Instance.StageClearInfos[level.symbol].GetLevelClearInfo(difficulty);
			// The star comparisons in TreasureUnit_internal and TreasureJems use this separate
			// LevelClearInfo, built from the stored one at construction time.
			this.prevClearInfo = new LevelClearInfo(prevClearInfo);

			// トレジャーユニット装備変更でジェムを得たかどうか
			this.treasureAwakeLimited = false;
			UnitInfo treasureInfo;
			if (level.Treasure != null && UserDataManager.Instance.Units.TryGetValue(level.Treasure.symbol, out treasureInfo))
			{
				// Decided once, at construction, from the treasure unit's Awakeness before the
				// battle; a treasure unit with no entry in Units leaves it false.
				this.treasureAwakeLimited = (treasureInfo.Awakeness >= 5);
			}
		}
	}

	/// <summary>
	/// ユニット毎のスコアデータ
	/// </summary>
	public class UnitScoreData
	{
		/// <summary>
		/// 現在のユニット情報(キャラバン前の情報の正規化)
		/// </summary>
		[Priratix.DebugEntity(Caption = "現在のユニット情報", Order = 100)]
		public UnitInfo CurrentUnit
		{
			get
			{
				// Empty slots built with a null UnitInfo keep prev null, so both CurrentUnit and
				// PreviousUnit return null for them.
				if (this.prev == null)
				{
					return null;
				}
				// Looks the unit up again by the snapshot's Symbol, giving the live UnitInfo to
				// set against PreviousUnit.
				return UserDataManager.Instance.Units[this.prev.Symbol];
			}
		}

		/// <summary>
		/// 以前のユニット情報(キャラバンで補正されている最大hp等)
		/// </summary>
		[Priratix.DebugEntity(Caption = "以前のユニット情報", Order = 200)]
		public UnitInfo PreviousUnit
		{
			get
			{
				return this.prev;
			}
		}

		/// <summary>
		/// 死亡フラグ
		/// </summary>
		[Priratix.DebugEntity(Caption = "死亡", Order = 300)]
		public bool IsDead
		{
			get { return this.isDead; }
			set { this.isDead = value; }
		}

		public override string ToString()
		{
			return this.GetType().Name + ": " + (this.prev != null ? this.prev.Symbol : "(null)");
		}

		private UnitInfo prev;	// キャラバン開始時点でランチャーが捕捉したユニットステータス
		private bool isDead;	// 戦闘不能ならtrue

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="unit"></param>
		public UnitScoreData(UnitInfo unit)
		{
			if (unit == null)
			{
				// A null unit leaves prev null and isDead false, which marks a vacant party slot.
				return;
			}

			// prev is a separate UnitInfo built from the stored one here; CurrentUnit's fresh
			// lookup is compared against it.
			this.prev = new UnitInfo(unit);
			this.isDead = false;
		}
	}




}
