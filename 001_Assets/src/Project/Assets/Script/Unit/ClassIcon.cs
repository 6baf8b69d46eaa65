/*
 * Shows an icon for the target unit's class, picking one of five sprites by its class symbol. It
 * refreshes every frame from Update, and also at once whenever target is set. It stays hidden
 * while the game is not in Playing or the target is missing or inactive.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Forest {
	/// <summary>
	/// クラスを示すアイコン。ターゲットの変更が容易になるように。フレンドリーに。
	/// </summary>
	public class ClassIcon : MonoBehaviour {
		/// <summary>
		/// ターゲットのユニット
		/// </summary>
		private Unit targetUnit;

		[SerializeField]
		private UnityEngine.UI.Image icon=null;

		/// <summary>
		/// クラスごとのスプライト
		/// princess : 0
		/// sword	: 1
		/// armor	: 2
		/// archer : 3
		/// mage	: 4
		/// </summary>
		[SerializeField]
		List<Sprite> sprites;

		void Awake() {
		}

		void Update() {
			UpdateSprite();
		}

		/// <summary>
		/// スプライトの更新
		/// </summary>
		void UpdateSprite()
		{
			if( GameManager.Instance.Result != GameManager.GameResult.Playing || target == null || !target.IsActive){
				icon.enabled = false;
				return;
			}
			icon.enabled = true;

			var symbol = targetUnit.Property.Class.symbol;
			// An unmatched symbol keeps the previous sprite, which is still shown and resized.
			switch( symbol ){
			case "princess":
				icon.sprite = sprites[0];
				break;
			case "sword":
				icon.sprite = sprites[1];
				break;
			case "armor":
				icon.sprite = sprites[2];
				break;
			case "archer":
				icon.sprite = sprites[3];
				break;
			case "mage":
				icon.sprite = sprites[4];
				break;
			}
			// Resizes the image to the chosen sprite's own pixel size.
			icon.SetNativeSize();
		}


		/// <summary>
		/// 表示対象のユニット
		/// </summary>
		/// <value>The target unit.</value>
		public Unit target{
			get{return targetUnit;}
			set{
				targetUnit = value;
				UpdateSprite();
			}
		}
	}
}
