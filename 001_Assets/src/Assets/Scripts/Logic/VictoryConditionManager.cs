using System;
using System.Collections.Generic;
using System.Linq;

namespace Forest
{
	/// <summary>
	/// クエストの星を数える.
	/// ☆1 は勝利, ☆2 はクエストの星獲得条件 (starCondition) の達成, ☆3 は☆2 に加えて,
	/// starWithoutBomb のクエストではボムを使わなかったこと.
	/// 星獲得条件は同名の Forest.VictoryConditions のクラスで, コンストラクタの引数はクッキーから取る:
	/// int は starCookieInt, それ以外 (クラス・ユニットのシンボル, UnitGroupMask・ConditionKind の名前) は
	/// starCookieStr をカンマで区切ったものを順に.
	/// </summary>
	public class VictoryConditionManager
	{
		private static VictoryConditionManager s_instance;

		private QuestProperty quest;
		private Forest.VictoryConditions.VictoryCondition starCondition;
		private Forest.VictoryConditions.UnuseBomb unuseBomb;
		private GameResult result;

		public static VictoryConditionManager Instance {
			get { return s_instance ?? (s_instance = new VictoryConditionManager()); }
		}

		/// <summary>
		/// 獲得した星. ビット i が☆(i + 1).
		/// </summary>
		public int StarMask {
			get {
				if (this.result != GameResult.Win) {
					return 0;
				}
				var mask = 1;
				if (this.starCondition == null || this.starCondition.IsPassed) {
					mask |= 2;
					if (!this.quest.starWithoutBomb || this.unuseBomb.IsPassed) {
						mask |= 4;
					}
				}
				return mask;
			}
		}

		/// <summary>
		/// クエストの開始時 (GameManager の初期化の後) に呼ぶ.
		/// </summary>
		public void OnBeginGame(GameScene scene)
		{
			this.quest = scene.CurrentQuest;
			this.starCondition = Create(this.quest.starCondition, this.quest.starCookieStr, this.quest.starCookieInt);
			this.unuseBomb = new Forest.VictoryConditions.UnuseBomb();
			this.result = GameResult.GiveUp;
			foreach (var condition in Conditions) {
				condition.OnBeginGame();
			}
		}

		public void OnBeginWave()
		{
			foreach (var condition in Conditions) {
				condition.OnBeginWave();
			}
		}

		public void OnEndWave()
		{
			foreach (var condition in Conditions) {
				condition.OnEndWave();
			}
		}

		public void OnEndGame(GameResult result)
		{
			this.result = result;
			foreach (var condition in Conditions) {
				condition.OnEndGame();
			}
		}

		private IEnumerable<Forest.VictoryConditions.VictoryCondition> Conditions {
			get {
				if (this.starCondition != null) {
					yield return this.starCondition;
				}
				yield return this.unuseBomb;
			}
		}

		private static Forest.VictoryConditions.VictoryCondition Create(VictoryConditionKind kind, string cookieStr, int cookieInt)
		{
			if (kind == VictoryConditionKind.None) {
				return null;
			}
			var type = typeof(Forest.VictoryConditions.VictoryCondition).Assembly.GetType("Forest.VictoryConditions." + kind);
			var ctor = type.GetConstructors()[0];
			var strings = new Queue<string>((cookieStr ?? string.Empty).Split(','));
			var args = ctor.GetParameters().Select(p => Cookie(p.ParameterType, strings, cookieInt)).ToArray();
			return (Forest.VictoryConditions.VictoryCondition)ctor.Invoke(args);
		}

		private static object Cookie(Type type, Queue<string> strings, int cookieInt)
		{
			if (type == typeof(int)) {
				return cookieInt;
			}
			var str = strings.Count > 0 ? strings.Dequeue().Trim() : string.Empty;
			if (type == typeof(ClassProperty)) {
				return PropertyManager.Instance.ClassPropertySheet.Records[str];
			}
			if (type == typeof(UnitProperty)) {
				return PropertyManager.Instance.UnitPropertySheet.Records[str];
			}
			return Enum.Parse(type, str);
		}
	}
}
