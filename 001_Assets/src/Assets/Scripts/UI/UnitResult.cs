/*
 * Animates one unit's experience gain on a result screen. Setup binds the level and next-exp
 * NumericViews to this object's properties, reads the starting level and gauge from the previous
 * unit data, and returns an action that loads the 3D model. Update does nothing until that model
 * object exists. SupplyExp moves the state from Idle to Running; Update then fills the gauge,
 * raising the level each time it wraps, until the interpolated experience reaches the final value,
 * while Skip jumps straight there. Either way the state ends at Done.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Priratix;

namespace Forest
{
	[PrefabSpecialization]
	public class UnitResult : MonoBehaviour
	{
		/// <summary>
		/// ステート.
		/// </summary>
		enum State
		{
			Idle,
			Running,
			Done,
		}

		/// <summary>
		/// 所属するシーン.
		/// </summary>
		Scene ownerScene;

		/// <summary>
		/// Gets the owner scene.
		/// </summary>
		public Scene OwnerScene {
			get {
				return ownerScene;
			}
		}

		/// <summary>
		/// 対象のユニットのスコアデータ.
		/// </summary>
		UnitScoreData score;

		/// <summary>
		/// Gets the score.
		/// </summary>
		public UnitScoreData Score {
			get {
				return score;
			}
		}
		
		/// <summary>
		/// 獲得経験値バーへのTransform参照.
		/// </summary>
		Transform expBar;
		
		/// <summary>
		/// レベルアップアニメーター.
		/// </summary>
		Animator levelUpAnimator;

		/// <summary>
		/// Unitアニメーション
		/// </summary>
		UnitAnimation unitAnim;

		/// <summary>
		/// 現在の
		/// </summary>
		Image levelText;

		/// <summary>
		/// Gets the unit animation.
		/// </summary>
		public UnitAnimation UnitAnimation {
			get {
				return unitAnim;
			}
		}

		/// <summary>
		/// レベル表示ビュー.
		/// </summary>
		NumericView levelView;

		/// <summary>
		/// 計算用レベル.
		/// </summary>
		int currentLevel;

		/// <summary>
		/// Gets the current level.
		/// </summary>
		public int CurrentLevel {
			get {
				return currentLevel;
			}
		}

		/// <summary>
		/// Gets the current exp.
		/// </summary>
		public int CurrentExp {
			// Idle and Done report the stored before and after values; while Running the value is
			// built from currentLevel and the gauge, so the number climbs with the bar.
			get {
				switch (state) 
				{
				case State.Idle:
					return score.PreviousUnit.Exp;
				case State.Done:
					return score.CurrentUnit.Exp;
				default:
					{
						int level = currentLevel;
						// Once the animated level passes the final one, the final experience is
						// reported so Update can finish.
						if (level > score.CurrentUnit.Level) {
							level = score.CurrentUnit.Level;
							return score.CurrentUnit.Exp;
						}

						int exp = LevelCalculator.CalcNeadedExp(level);
						// Max level is taken from the previous unit's MaxLevel here and in
						// NextExp, GetExpRate and UpdateLevelColor.
						if (level >= score.PreviousUnit.MaxLevel) 
						{
							// 最大レベル
							return exp;
						}
						int nextExp = LevelCalculator.CalcNeadedExp(level + 1);

						return Mathf.RoundToInt(InterpolationAlgorithms.FloatLerp(exp, nextExp, value));
					}
				}
			}
		}

		/// <summary>
		/// Gets the next exp.
		/// </summary>
		public int NextExp {
			get {
				// At max level there is nothing left to gain, so 0 is shown.
				if (currentLevel >= score.PreviousUnit.MaxLevel) {
					return 0;
				}
				int nextExp = LevelCalculator.CalcNeadedExp(currentLevel + 1);
				return nextExp - CurrentExp;
			}
		}

		/// <summary>
		/// 経験値ゲージ.
		/// </summary>
		float value;

		/// <summary>
		/// 経験値ゲージの上昇速度.
		/// </summary>
		float gaugeSpeed;

		/// <summary>
		/// ステート.
		/// </summary>
		State state;

		/// <summary>
		/// セットアップ.
		/// </summary>
		/// <param name="score">Score.</param>
		public IAction Setup(Scene ownerScene, UnitScoreData score, GameObject animObjPrefab)
		{
			this.ownerScene = ownerScene;
			this.score = score;
			this.state = State.Idle;

			levelText = transform.FindChild ("txt_lv").GetComponent<Image>();
			levelView = transform.FindChild ("txt_lv/number").GetComponent<NumericView> ();
			// Lambdas are bound, so the views read CurrentLevel and NextExp anew on every redraw.
			levelView.SetValue (() => CurrentLevel);
			
			NumericView nextExpView = transform.FindChild ("txt_next/number").GetComponent<NumericView> ();
			nextExpView.SetValue (() => NextExp);
			
			this.expBar = transform.FindChild("bar_plate/bar");

			currentLevel = this.score.PreviousUnit.Level;

			UpdateLevelColor();

			value = GetExpRate(this.score.PreviousUnit);

			levelUpAnimator = transform.FindChild ("txt_level_up").GetComponent<Animator> ();
			Transform modelParent = transform.FindChild ("unit_pos");

			return new CoroutineProcessor (CreateUnitModel(modelParent, animObjPrefab));
		}

		/// <summary>
		/// 経験値取得処理.
		/// </summary>
		public ICancelableAction SupplyExp()
		{
			state = State.Running;
			// Starting speed of the gauge, in gauge widths per second; Update accelerates it.
			gaugeSpeed = 0.3f;

			return new CancelableAction (
				new While(() => state == State.Running),
				new Action (Skip)
			);
		}
		
		/// <summary>
		/// 現在進行中のスキップ.
		/// </summary>
		public void Skip()
		{
			if (state != State.Running) {
				return;
			}

			int prevLevel = currentLevel;

			currentLevel = score.CurrentUnit.Level;
			value = GetExpRate(score.CurrentUnit);
			state = State.Done;

			if (currentLevel > prevLevel) {
				UpdateLevelColor();
				PlayLevelUpEffect ();
			}
		}

		void Update()
		{
			if (unitAnim == null) return;
			if (state == State.Running) {
				int prevLevel = currentLevel;

				// Unscaled time keeps the gauge moving when the time scale is changed or zero.
				value += Time.unscaledDeltaTime * gaugeSpeed;
				// A full gauge wraps to empty and counts as one level; any overshoot beyond 1 is
				// dropped.
				if (value >= 1.0f) {
					value = 0.0f;
					currentLevel += 1;
				}

				// Speed grows by 0.1 per second up to 1.5, so long gains finish faster.
				gaugeSpeed += Time.unscaledDeltaTime * 0.1f;
				if (gaugeSpeed >= 1.5f) {
					gaugeSpeed = 1.5f;
				}

				// Reaching the target snaps the level and gauge to the final values, which also
				// replaces any level or gauge overshoot from this frame.
				if (CurrentExp >= score.CurrentUnit.Exp) {
					currentLevel = score.CurrentUnit.Level;
					value = GetExpRate(score.CurrentUnit);
					state = State.Done;
				}

				// The effect plays at most once per frame, even when the snap above jumps several
				// levels.
				if (currentLevel > prevLevel) {
					UpdateLevelColor();
					PlayLevelUpEffect ();
				}
			}

			// The bar is scaled horizontally by the gauge, from 0 for empty to 1 for full.
			expBar.localScale = new Vector3(value, 1, 1);
		}

		/// <summary>
		/// Gets the exp rate.
		/// </summary>
		/// <returns>The exp rate.</returns>
		/// <param name="info">Info.</param>
		float GetExpRate(UnitInfo info) 
		{
			// Fraction of the way from this level's threshold to the next: thresholds 100 and 160
			// with 130 experience give (130 - 100) / 60 = 0.5.
			int exp = LevelCalculator.CalcNeadedExp(info.Level);
			if (info.Level >= score.PreviousUnit.MaxLevel) {
				// 最大レベル
				return 1.0f;
			}
			int nextExp = LevelCalculator.CalcNeadedExp(info.Level + 1);
			int lvNextExp = nextExp - exp;
			return (float)(info.Exp - exp) / (float)lvNextExp;
		}

		/// <summary>
		/// ユニットの3D生成処理を返す.
		/// </summary>
		IEnumerable<IAction> CreateUnitModel(Transform parent, GameObject animObjPrefab)
		{
			// unitAnim is set here, which is what lets Update start running.
			GameObject obj = ownerScene.InstantiateGameObject (animObjPrefab, parent.gameObject, score.CurrentUnit.Symbol); 
			unitAnim = obj.GetComponent<UnitAnimation> ();

			var unitProp = score.PreviousUnit.Property;
			IAction<GameObject> modelLoading = ownerScene.LoadAsset<GameObject>("units", unitProp.model);
			yield return modelLoading;

			GameObject modelPrefab = modelLoading.Result;
			ownerScene.InstantiateGameObject(modelPrefab, obj, "model");
			foreach (Transform tr in obj.transform.TraverseHierarchy(true)) 
			{
				// Every object under the unit, model included, is moved to the UI layer.
				tr.gameObject.layer = LayerMask.NameToLayer ("UI");
			}

			// カラー決定
			unitAnim.Color = !score.IsDead ? Color.white : new Color(0.2f, 0.2f, 0.2f);
		}

		void PlayLevelUpEffect()
		{
			SoundManager.Instance.PlaySE("unit_level_up");
			levelUpAnimator.SetTrigger("LevelUp");
		}

		void UpdateLevelColor()
		{
			if (currentLevel >= score.PreviousUnit.MaxLevel) {
				// Light blue marks a unit at max level, on both the label and the digits.
				levelText.color = new Color(0.39f, 0.9f, 1.0f);
				levelView.SetColor(new Color(0.39f, 0.9f, 1.0f));
			} else {
				levelText.color = Color.white;
				levelView.SetColor(Color.white);
			}
		}
	}
}
