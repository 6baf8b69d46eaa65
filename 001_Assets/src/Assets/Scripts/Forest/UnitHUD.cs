/*
 * Follows one unit on screen and shows its buff or debuff state. GameHUD assigns the target, and
 * the setter hands the unit to the HP bar and class icon. Each Update moves the HUD over the
 * unit's view and refreshes the status icon and the up or down arrow. Awake hides the class icon,
 * the status icon and both arrows, so nothing shows until a condition is present.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Forest {
 public class UnitHUD : MonoBehaviour {
	[SerializeField] private ClassIcon classIcon;
	[SerializeField] private SpriteReference buffSprites;

	private Image statusIcon;
	private GameObject buffAnimation;
	private GameObject debuffAnimation;

	private Unit unit;
	[SerializeField] private HPBar HPBar;

	[SerializeField] private Vector3 offset2D = new Vector3(0, 0, 0);
	[SerializeField] private Vector3 offset3D = new Vector3(0, 0, 0);

	public bool classView {
		set {
			this.classIcon.gameObject.SetActive(value);
		}
	}

	public Unit target {
		private get {
			return unit;
		}
		set {
			unit = value;

			// nullが入った時は特に設定せずそのまま残しておく
			// そうしないとObjectNull～Exceptionが連鎖する
			if (unit != null) {
				this.HPBar.target = unit;
				this.classIcon.target = unit;
			}
		}
	}

	void Awake() {
		// Starting with null leaves the HP bar and class icon untouched, because the setter skips
		// null.
		this.target = null;
		this.classView = false;

		var child = this.transform.FindChild("yajirushi_up");
		this.buffAnimation = child.gameObject;

		child = this.transform.FindChild("yajirushi_down");
		this.debuffAnimation = child.gameObject;

		child = this.transform.FindChild("StatusIcon");
		this.statusIcon = child.GetComponent<Image>();

		this.statusIcon.gameObject.SetActive(false);

		// とりあえず切っとく
		this.buffAnimation.gameObject.SetActive(false);
		this.debuffAnimation.gameObject.SetActive(false);
	}

	void Update() {
		if (this.target == null) {
			return;
		}

		this.UpdatePosition();
		this.UpdateConditions();
	}

	// 敵・味方両方の座標を更新
	private void UpdatePosition() {
		if (this.target == null || this.target.View == null) {
			return;
		}
	
		var worldPoint = this.target.View.Transform.position;
		// offset3D shifts the point in world space before projection, and offset2D shifts the
		// result on screen afterwards.
		var screenPoint = GlobalView.WorldToScreenPoint(worldPoint + this.offset3D);

		// 画面上の描画位置にオフセットを加える
		this.transform.position = screenPoint + offset2D;
	}

	// バフ・デバフの状態
	// 状態アイコンの表示、更新
	private void UpdateConditions() {
		// A missing view or condition, a decided game result or an inactive unit each hide the
		// icon and both arrows.
		if (this.target == null || this.target.View == null || this.target.View.CurrentCondition == null || GameManager.Instance.Result != EndKind.None || !this.target.IsActive) {
			this.statusIcon.gameObject.SetActive(false);
			this.buffAnimation.gameObject.SetActive(false);
			this.debuffAnimation.gameObject.SetActive(false);
			return;
		}

        bool visible = true;
        bool? buff = null;
        // Each stat uses one sprite for both buff and debuff: attack 0, defence 1, magic defence
        // 2, speed 3, and LongArch 4, which counts as a buff. The arrow shows which way the stat
        // went. Any other condition hides the icon, and with buff left null, both arrows too.
        switch (this.target.View.CurrentCondition) {
			case ConditionKind.AtkBuff:
				this.statusIcon.sprite = this.buffSprites.sprites[0];
				buff = true;
				break;
			case ConditionKind.AtkDebuff:
				this.statusIcon.sprite = this.buffSprites.sprites[0];
				buff = false;
				break;
			case ConditionKind.DefBuff:
				this.statusIcon.sprite = this.buffSprites.sprites[1];
				buff = true;
				break;
			case ConditionKind.DefDebuff:
				this.statusIcon.sprite = this.buffSprites.sprites[1];
				buff = false;
				break;
			case ConditionKind.MDefBuff:
				this.statusIcon.sprite = this.buffSprites.sprites[2];
				buff = true;
				break;
			case ConditionKind.MDefDebuff:
				this.statusIcon.sprite = this.buffSprites.sprites[2];
				buff = false;
				break;
			case ConditionKind.SpeedBuff:
				this.statusIcon.sprite = this.buffSprites.sprites[3];
				buff = true;
				break;
			case ConditionKind.SpeedDebuff:
				this.statusIcon.sprite = this.buffSprites.sprites[3];
				buff = false;
				break;
			case ConditionKind.LongArch:
				this.statusIcon.sprite = this.buffSprites.sprites[4];
				buff = true;
				break;
			default:
				visible = false;
				break;
		}

		this.buffAnimation.gameObject.SetActive(buff.HasValue && buff.Value == true);
		this.debuffAnimation.gameObject.SetActive(buff.HasValue && buff.Value == false);
		this.statusIcon.gameObject.SetActive(visible);
	}

 }
}
