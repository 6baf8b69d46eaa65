/*
 * Drives one board piece tied to a unit model. Each frame it tints the plate by the unit's class,
 * or gray when the unit is stoned, and starts or stops an attached flash effect by the unit's
 * bingo level. It then snaps the piece to the unit's board location. Slide tweens to that location
 * instead, and Update stops snapping until the tween finishes. Awake must find the model before
 * Setup runs.
 */
using System;
using UnityEngine;
using Priratix;

namespace Forest
{
	/// <summary>
	/// スライドパネルの１個の駒.
	/// </summary>
	public class SlidePiece : MonoBehaviour
	{
		UnitModel model;
		ColoredModel colorChanger;

		/// <summary>
		/// 初期化.
		/// </summary>
		/// <param name="index">パーティ上の位置</param>
		/// <param name="unit">パーティメンバー</param>
		/// <returns>終了を検知するアクション</returns>
		public IAction Setup(int index, Unit unit)
		{
			this.index = index;
			return model.Setup(Scene.Current, unit);
		}

		/// <summary>
		/// パーティ上の位置.
		/// </summary>
		public int MemberIndex { get { return index; } }
		int index;

		/// <summary>
		/// モデルへの参照.
		/// </summary>
		public UnitModel Model { get { return model; } }

		/// <summary>
		/// スライド中.
		/// </summary>
		public bool IsSliding { get { return (sliding != null); } }

		void Awake()
		{
			model = transform.FindChild("unit").GetComponent<UnitModel>();
			colorChanger = GetComponent<ColoredModel>();
		}

		void Update()
		{
			// Nothing below runs until Setup has given the model a unit, so the calls below never
			// see a null unit here.
			if (model == null || model.TargetUnit == null) { return; }

			// 色を合わせる
			UpdateColor();

			// モデルのローカル座標を調整
			model.transform.localPosition = new Vector3(0, 0, UnitModel.ZPositionOffset);

			// スライド演出中は更新しない
			if (sliding != null) {
				// While the tween runs, snapping would fight it, so the position is left to the
				// tween.
				if (!sliding.IsFinished) {
					return;
				}

				sliding = null;
			}

			// 配置を合わせる
			var targetPos = CalcPosition();
			transform.localPosition = targetPos;
		}

		Effect bingoEffect;

		void UpdateColor()
		{
			var targetColor = Color.white;
			var unit = model.TargetUnit;
			if (unit != null) {
				targetColor = unit.Property.Class.PlateColor;
				// Stone overrides the class color with mid gray, and that gray also tints a flash
				// started on the same frame.
				if(unit.Conditions.Contains(ConditionKind.Stone)){
					// ロックされていたら薄暗くする
					targetColor = new Color(0.5f, 0.5f, 0.5f);
				}
			}

			if ((unit != null) && unit.IsActive) {

				// エンハンスレベルが1以上か
				if (unit.BingoLevel > 0) {
					// Also restarts the flash if its game object has been destroyed.
					if (bingoEffect == null || bingoEffect.GameObject == null) {
						// 特殊エンハンス演出開始
						bingoEffect = PlayAttachEffect("flash_00", Vector3.up);
						bingoEffect.ParticleSystem[0].startColor = targetColor;
					}
				}
				else {
					if (bingoEffect != null) {
						// 特殊エンハンス演出終了
						bingoEffect.GameObject.transform.SetParent(null, true);
						bingoEffect.Stop();
						bingoEffect = null;
					}
				}
			}
			else {
				if (bingoEffect != null) {
					// 特殊エンハンス演出終了
					bingoEffect.GameObject.transform.SetParent(null, true);
					bingoEffect.Stop();
					bingoEffect = null;
				}
			}

			colorChanger.Color = targetColor;
		}

		/// <summary>
		/// スライド演出.
		/// </summary>
		/// <returns>終了を検知するアクション</returns>
		public IAction Slide()
		{
			// Reads the unit's location when called, so the board must move the unit first; it
			// eases with deceleration and a 0.1 duration argument.
			var ip = new Interpolation<Vector3>(
				transform.localPosition,
				CalcPosition(),
				0.1f,
				InterpolationAlgorithms.Vector3Decel,
				v => transform.localPosition = v);
			sliding = ip;
			return sliding;
		}
		IAction sliding;

		/// <summary>
		/// 反映先の座標を計算.
		/// </summary>
		/// <returns>ローカル座標</returns>
		Vector3 CalcPosition()
		{
			var unit = model.TargetUnit;
			return GameView.LocationToWorldPosition(unit.Location, 0f);
		}

		/// <summary>
		/// エフェクトを再生.
		/// </summary>
		/// <param name="name">エフェクト名</param>
		/// <param name="localPos">ローカル座標</param>
		/// <returns>再生したエフェクト</returns>
		Effect PlayAttachEffect(string name, Vector3 localPos)
		{
			return EffectManager.Instance.Play(
				model.OwnerScene,
				name,
				localPos,
				gameObject);
		}
	}
}
