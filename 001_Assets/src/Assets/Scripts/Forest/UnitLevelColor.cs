/*
 * Tints every listed digit image with the colour that the given unit's level maps to.
 */
using UnityEngine;
using System.Collections.Generic;
using Priratix;
using UnityEngine.UI;

namespace Forest
{
	public class UnitLevelColor : MonoBehaviour
	{
		[SerializeField]
		private List<Image> numericImages;

		public void UpdateColor(UnitInfo info)
		{
			var color = info.LevelColor();
			this.numericImages.ForEach(image => image.color = color);
		}
	}
}
