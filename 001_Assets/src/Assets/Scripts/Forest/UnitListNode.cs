/*
 * Shows one unit in the scrolling unit list: a 3D model on a class-coloured plate, with level
 * digits and a party mark. Setup loads the unit's preview mesh, fills in level and ownership
 * state, and runs Update once. After that, Update runs each frame, culling the node when it is off
 * screen and easing the model's height and size depending on whether the viewer has marked it
 * selected via Selected.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Priratix;
using UnityEngine.UI;

namespace Forest
{
	public class UnitListNode : MonoBehaviour
	{
		public string unitSymbol { get; private set; }

		private GameObject unitRoot;
		private bool isSelected;
		private bool initialized;
		private bool hasUnit;

		[SerializeField]
		private NumericView levelView;

		[SerializeField]
		private UnitLevelColor levelColor;

		[SerializeField]
		private Image levelText;

		[SerializeField]
		private GameObject partyMark;

		[SerializeField]
		private MeshRenderer unitModelRenderer;

		[SerializeField]
		private MeshRenderer panelModelRenderer;

		[SerializeField]
		private ColoredModel unitColor;

		[SerializeField]
		private ColoredModel panelColor;

		public IEnumerable<IAction> Setup(Scene owner, string symbol, float modelScale, bool organize)
		{
			this.initialized = false;
			// An empty symbol leaves initialized false, so Update does nothing for this node.
			if(string.IsNullOrEmpty(symbol)) yield break;

			this.unitSymbol = symbol;
			this.hasUnit = UserDataManager.Instance.Units.ContainsKey(this.unitSymbol);
			var unit = PropertyManager.Instance.UnitPropertySheet.Records[this.unitSymbol];

			var assetBundleName = "units";
			var loadAsset = owner.LoadAsset<GameObject>(assetBundleName, unit.previewModel);
			yield return loadAsset;

			this.unitRoot = this.transform.FindChild("UnitRoot").gameObject;
			this.unitRoot.transform.localScale = new Vector3(modelScale, modelScale, modelScale);

			// The loaded prefab is not instantiated; only its mesh is copied onto the existing
			// renderer.
			var filter = loadAsset.Result.GetComponent<MeshFilter>();
			var m_filter = this.unitModelRenderer.gameObject.GetComponent<MeshFilter>();
			m_filter.sharedMesh = filter.sharedMesh;

			if(this.hasUnit)
			{
				var info = UserDataManager.Instance.Units[unit.symbol];
				this.levelView.SetValue(() => info.Level);
				this.levelColor.UpdateColor(info);
			}

			// Hidden here; Update decides each frame whether the level digits are visible.
			this.levelText.gameObject.SetActive(false);
			this.levelView.gameObject.SetActive(false);
			this.panelColor.Color = unit.Class.PlateColor;
			// Units the player does not own are shown as black silhouettes.
			this.unitColor.Color = (this.hasUnit) ? Color.white : Color.black;

			var isPartyMember = false;
			if(organize)
			{
				var partyID = UserDataManager.Instance.BasicInfo.CurrentPartyID;
				var party = UserDataManager.Instance.Parties[partyID];
				isPartyMember = party.Members.Contains(unit.symbol);
			}
			this.partyMark.SetActive(isPartyMember);

			this.initialized = true;
			Update();
		}

		public void Selected(float scale, float width, Color color, bool selected)
		{
			this.isSelected = selected;
			var element = this.gameObject.GetComponent<LayoutElement>();
			element.preferredWidth = width;
			var position = this.unitRoot.transform.localPosition;
			this.unitRoot.transform.localPosition = position;
		}

		private void Update()
		{
			if(!this.initialized) return;

			var parentRect = (RectTransform)this.gameObject.transform.parent;
			var parentPosX = parentRect.localPosition.x;
			var plateX = parentPosX + this.transform.localPosition.x;

			// plateX is the node's x relative to the scroll content's parent; with a
			// 1080-pixel-wide screen a node is drawn while the absolute value of plateX is under
			// 690.
			var isNodeVisible = Mathf.Abs(plateX) < (Screen.width / 2) + 150; 
			this.unitModelRenderer.enabled = isNodeVisible;
			this.panelModelRenderer.enabled = isNodeVisible;
			this.unitColor.enabled = isNodeVisible;
			this.panelColor.enabled = isNodeVisible;

			this.levelView.gameObject.SetActive(isNodeVisible && hasUnit && !isSelected);
			this.levelText.gameObject.SetActive(isNodeVisible && hasUnit && !isSelected);

			if(isNodeVisible)
			{
				var unitPos = this.unitRoot.transform.localPosition;
				var unitMove = 4f;
				// Each frame an unselected model rises by 4 toward 0 and a selected one sinks
				// toward -40.
				unitPos.y = Utility.Clamp((!this.isSelected) ? unitPos.y + unitMove : unitPos.y - unitMove, -40f, 0f);
				this.unitRoot.transform.localPosition = unitPos;

				var unitScale = this.unitRoot.transform.localScale;
				var growSpeed = 0.45f;
				// Scale moves by 0.45 a frame between 6 and 10.5, so going from 6 to 10.5 takes 10
				// frames.
				unitScale.x = unitScale.y = unitScale.z = Utility.Clamp((!this.isSelected) ? unitScale.x - growSpeed : unitScale.x + growSpeed, 6f, 10.5f);
				this.unitRoot.transform.localScale = unitScale;
			}
			else
			{
				// Off screen the model snaps back to the unselected size of 6 rather than easing.
				if(this.unitRoot.transform.localScale.x != 6f)
				{
					this.unitRoot.transform.localScale = new Vector3(6f, 6f, 6f);
				}
			}
		}
	}
}
