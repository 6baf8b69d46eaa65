/*
 * Shows one unit's model, instantiating it under a new child node on the first Setup and
 * afterwards only swapping in the new prefab's mesh, then tints it and bobs it vertically each
 * frame.
 */
using UnityEngine;
using System;
using Priratix;

namespace Forest
{
	public class UnitModelViewer : MonoBehaviour
	{
		// Updateパラメータ
		private float timer;
		private Unit unit;
		private ColoredModel colorChanger;
		private GameObject modelNode;

		public Unit TargetUnit { get { return this.unit; } }

		public void Setup(Scene owner, Unit targetUnit, GameObject prefab)
		{
			if(owner == null)
			{
				throw new InvalidOperationException("Sceneの指定が無効です.");
			}

			// Setup for a unit with the same Property as the current one does nothing.
			if(this.unit != null && this.unit.Property == targetUnit.Property)return;

			this.unit = targetUnit;

			if(this.modelNode == null)
			{
				var node = owner.CreateGameObject(this.gameObject, "node", null);
				this.modelNode = owner.InstantiateGameObject(prefab, node, null);
			}
			else
			{
				var filter = prefab.GetComponent<MeshFilter>();
				var m_filter = this.modelNode.gameObject.GetComponent<MeshFilter>();
				m_filter.sharedMesh = filter.sharedMesh;
			}

			var scale = Unit.BaseScale;
			this.modelNode.transform.localScale = new Vector3(scale, scale, scale);
			this.UpdateColor();
		}

		void Awake()
		{
			this.colorChanger = this.GetComponent<ColoredModel>();
		}

		private void UpdateColor()
		{
			var color = Color.white;
			var unit = this.unit;

			if(unit != null)
			{
				// The class plate colour is used only for an active unit; otherwise the model
				// stays white.
				if(unit.IsActive) color = unit.Property.Class.PlateColor;
			}
			this.colorChanger.Color = color;
		}

		// Update is called once per frame
		void Update()
		{
			if(this.modelNode == null) return;

			this.timer += Time.deltaTime;
			while(2f < this.timer) this.timer -= 2f;

			var position = 0f;
			if(1f < this.timer)
			{
				position = InterpolationAlgorithms.FloatDecel(0f, 2f, this.timer);
			}
			else
			{
				position = InterpolationAlgorithms.FloatAccel(2f, 0f, this.timer - 1f);
			}

			var localPos = this.modelNode.gameObject.transform.localPosition;
			localPos.y = position;
			this.modelNode.gameObject.transform.localPosition = localPos;
		}
	}
}
