/*
 * Draws a health bar above a unit. Awake measures the full bar width. Each frame, Update either
 * hides the bar or moves it over the unit and scales the fill by the remaining Hp fraction.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace Forest {
 public class HPBar : MonoBehaviour {

	// HPの満タン部分のサイズ
	private float barSize = 10F;

	[SerializeField] private Color memberColor = Color.white;
	[SerializeField] private Color enemyColor = Color.white;

	private Unit targetUnit;
	private Image currentBar;
	private List<Image> images;

	public Unit target {
		get {
			return targetUnit;
		}
		set {
			targetUnit = value;
			// Enemies get enemyColor, and all other units, including null, get memberColor.
			// currentBar is set in Awake, so target must be assigned after Awake.
			if (targetUnit != null && targetUnit is Enemy){
				currentBar.color = enemyColor;
			}
			else {
				currentBar.color = memberColor;
			}
		}
	}

	void Awake() {
		var parent = this.transform.parent.GetComponent<Image>();
		var self = this.transform.GetComponent<Image>();

		var child = this.transform.FindChild("BarValue");
		this.currentBar = child.GetComponent<Image>();

		// サイズを取得
		this.barSize = parent.rectTransform.sizeDelta.x + self.rectTransform.sizeDelta.x;

		var image = this.transform.parent.GetComponent<Image>();
		this.images = new List<Image>();
		this.images.Add(image);
		this.images.Add(currentBar);
	}

    void Update() {
		if (GameManager.Instance.Result != EndKind.None || target == null || !target.IsActive || target is Princess || target.Hp == target.Status.MaxHp) {

			// 勝敗が着いている
			// ターゲットがない、または非アクティブ
			// ターゲットが姫
			// HPが満タン
			// それぞれの場合のみ非表示
			this.visibility = false;
			return;
		}

        this.visibility = true;
		this.UpdateBar((float)target.Hp / (float)target.Status.MaxHp);
	}

	private void UpdateBar(float current) {
		var cam = GlobalView.Instance.MainCamera;
		var guiCam = GlobalView.Instance.GUICamera;

		// 現在地と座標をそのまま使用
		var worldPoint = target.View.Transform.position;
		var offset = new Vector3(0, 20, 4);

		var pos = cam.WorldToScreenPoint(worldPoint + offset);
		pos.z = 10;

		// ピクセルパーフェクトになるように小数点を強制切り捨て
		pos.x = Mathf.Floor(pos.x);
		pos.y = Mathf.Floor(pos.y);

		this.transform.position = guiCam.ScreenToWorldPoint(pos);

		// Rounds the fraction up to tenths: 37 of 100 Hp gives 0.37, then 4 / 10 = 0.4. Any
		// nonzero Hp therefore shows at least a tenth of the bar.
		var val = (float)Math.Ceiling(current * 10F) / 10.0f;

		this.currentBar.rectTransform.sizeDelta = new Vector2(this.barSize * val, this.currentBar.rectTransform.sizeDelta.y);
	}

	private bool visibility {
		set {
			// ギリギリまで出したいので直接改変してます
			if (images[0].enabled != value) {
				images.ForEach(image => {
					image.enabled = value;
				});
			}
		}
	}
 }
}
