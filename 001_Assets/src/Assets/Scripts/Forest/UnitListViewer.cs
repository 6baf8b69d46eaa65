/*
 * Builds and runs a horizontal, scrolling list of UnitListNode objects for one unit class, and
 * reports which unit sits at the centre. SetupProcess, wrapped by Setup, creates or reuses nodes,
 * sets each up in name order and scrolls so a chosen unit is centred; SetScrollPosition repeats
 * that scroll on demand. Once init is true, Update picks the active node nearest world x 0, swaps
 * the selected state, raises OnChanged and shows each arrow unless the centre node is at that end.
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
	public class UnitListViewer : MonoBehaviour
	{
		public Action<string> OnChanged;

		private List<UnitListNode> nodeList = new List<UnitListNode>(16);

		/// <summary>
		/// Keeps only units of the class whose CaptureAs is the unit itself, ordered by name; node
		/// order and scroll indices both rely on this order.
		/// </summary>
		public static IEnumerable<UnitProperty> GetSortedUnitList(string classSymbol)
		{
			var classSheet = PropertyManager.Instance.UnitPropertySheet;
			var units = classSheet.Records
				.Where(unit => unit.Class.symbol == classSymbol && unit == unit.CaptureAs)
				.OrderBy(unit => unit.name);

			return units;
		}

		public IAction Setup(Scene owner, string classSymbol, string unitSymbol, bool isOrganize, int reserveCount = 32)
		{
			return new CoroutineProcessor(this.SetupProcess(owner, classSymbol, unitSymbol, reserveCount, isOrganize), null, true);
		}

		public void SetScrollPosition(string unitSymbol)
		{
			if(unitSymbol == null) return;

			var property = PropertyManager.Instance.UnitPropertySheet.Records[unitSymbol];
			var units = GetSortedUnitList(property.Class.symbol);

			// 3Dのユニット一覧
			var unitCount = units.Count();
			var targetUnitIndex = 0;
			if(property != null)
			{
				foreach(var unit in units)
				{
					if(unit == property)
					{
						break;
					}
					targetUnitIndex++;
				}
			}

			// 座標更新
			var position = this.scroll.content.localPosition;
			// Nodes are 150 wide; with 5 units and index 0, x is -150*(0-2.5)-75 = 300, and with 4
			// units it is -150*(0-2)-75 = 225. If the unit is not found, the index ends equal to
			// unitCount.
			if(unitCount % 2 == 0)
			{
				position.x = -150 * (targetUnitIndex - (unitCount/2)) - (150/2);
			}
			else
			{
				position.x = -150 * (targetUnitIndex - (unitCount/2f)) - (150/2f);
			}
			this.scroll.content.localPosition = position;

			// 操作後、位置調整のために勝手に動くのを防ぐ為velocityを0にしておく
			this.scroll.velocity = new Vector2(0f, 0f);
		}

		public IEnumerable<IAction> SetupProcess(Scene owner, string classSymbol, string unitSymbol, int reserveCount, bool organize)
		{
			// A second call while one is running returns at once; isInitializing is cleared only
			// at the end of a full run.
			if(this.isInitializing) yield break;

			// Clamped during the rebuild, then set back to Elastic one frame after the scroll
			// position is set.
			this.scroll.movementType = ScrollRect.MovementType.Clamped;

			UnitProperty target = null;
			if(unitSymbol != null)
			{
				target = PropertyManager.Instance.UnitPropertySheet.Records[unitSymbol];
				// A given unit overrides classSymbol with that unit's own class.
				classSymbol = target.Class.symbol;
			}

			this.init = false;
			this.isInitializing = true;
			this.gameObject.SetActive(false);
			yield return null;
			var loadAsset = owner.LoadAsset<GameObject>("ui/menu", "UnitListNode");
			yield return loadAsset;

			var units = GetSortedUnitList(classSymbol);
			var unitCount = units.Count();

			// ユニットノード生成
			var currentChildCount = this.gameObject.transform.childCount;
			// Only the shortfall beyond the existing children is created, so nodes from an
			// earlier, larger class are reused, and those past unitCount are hidden below.
			for(var i = currentChildCount; i < unitCount; i++)
			{
				var obj = owner.InstantiateGameObject(loadAsset.Result, this.gameObject, "unit" + i.ToString());
				obj.transform.SetAsLastSibling();
				var node = obj.GetComponent<UnitListNode>();
				nodeList.Add(node);
			}

			var index = 0;
			var unitArray = units.ToArray();
			foreach(var node in this.nodeList)
			{
				node.gameObject.SetActive(index < unitCount);
				if(node.gameObject.activeSelf)
				{
					// Each node's setup is awaited in turn before the next node starts.
					yield return new CoroutineProcessor(node.Setup(owner, unitArray[index].symbol, this.defaultScale, organize), null, true);
				}
				index++;
			}

			var layout = this.GetComponent<HorizontalLayoutGroup>();
			layout.padding.left = 257;
			layout.padding.right = layout.padding.left;

			this.init = true;
			this.isInitializing = false;
			this.gameObject.SetActive(true);

			// Updata走らないとActive化されないので待つ
			yield return new Until(() => this.gameObject.activeSelf);

			// 3Dのユニット一覧
			var targetUnitIndex = 0;
			if(target != null)
			{
				foreach(var unit in units)
				{
					if(unit == target)
					{
						break;
					}
					targetUnitIndex++;
				}
			}
			if(unitSymbol == null)
			{
				targetUnitIndex = 0;
			}

			// 座標更新
			var position = this.scroll.content.localPosition;
			if(unitCount % 2 == 0)
			{
				position.x = -150 * (targetUnitIndex - (unitCount/2)) - (150/2);
			}
			else
			{
				position.x = -150 * (targetUnitIndex - (unitCount/2f)) - (150/2f);
			}
			this.scroll.content.localPosition = position;

			// 操作後、位置調整のために勝手に動くのを防ぐ為velocityを0にしておく
			this.scroll.velocity = new Vector2(0f, 0f);

			yield return null;
			this.scroll.movementType = ScrollRect.MovementType.Elastic;
		}

		[SerializeField]
		private float defaultScale = 6f;

		[SerializeField]
		private float selectedScale = 10f;

		[SerializeField]
		public ScrollRect scroll;

		private UnitListNode current;
		private bool init;
		private bool isInitializing;

		[SerializeField]
		public GameObject leftArrow;

		[SerializeField]
		public GameObject rightArrow;

		private void Update()
		{
			if(!this.init) return;

			// GetComponentsInChildren skips inactive objects by default, so hidden spare nodes
			// never become the centre.
			var nodeArray = this.gameObject.GetComponentsInChildren<UnitListNode>();
			UnitListNode other = null;
			foreach(var node in nodeArray)
			{
				if( other == null || Mathf.Abs(node.transform.position.x) < Mathf.Abs(other.transform.position.x) )
				{
					other = node;
				}
			}

			if( other == null ) return;

			// Work is done only when the centred unit changes, not every frame.
			if(this.current == null || this.current.unitSymbol != other.unitSymbol)
			{
				if(this.current != null)
				{
					current.Selected(this.defaultScale, 150f, Color.white, false);
				}
				this.current = other;
				this.current.Selected(this.selectedScale, 150f, Color.blue, true);
				if(this.OnChanged != null)
				{
					this.OnChanged(this.current.unitSymbol);
				}

				var leftNode = this.nodeList.FirstOrDefault(node => node.gameObject.activeSelf);
				var rightNode = this.nodeList.LastOrDefault(node => node.gameObject.activeSelf);

				rightArrow.SetActive(rightNode != null && rightNode.unitSymbol != this.current.unitSymbol);
				leftArrow.SetActive(leftNode != null && leftNode.unitSymbol != this.current.unitSymbol);
			}
		}
	}
}
