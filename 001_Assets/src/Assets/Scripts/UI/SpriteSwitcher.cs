/*
 * Swaps the sprite of the Image on the same object by index into a serialized list; a null entry
 * hides the Image instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Forest
{
	[Serializable]
	public class SpriteReference : MonoBehaviour
	{
		[SerializeField]
		public List<Sprite> sprites;

		[ContextMenu("reset")]
		public void Recollect()
		{
		}
	}

	public class SpriteSwitcher : MonoBehaviour
	{
		Image targetImage;

		[SerializeField]
		List<Sprite> sprites = new List<Sprite>(2);

		public void Set(int index)
		{
			if (targetImage == null) {
				targetImage = gameObject.GetComponent<Image> ();
			}

			// Indices at or past the list's end leave the Image as it is.
			if (index < sprites.Count()) {
				if (sprites [index] != null) {
					targetImage.enabled = true;
					targetImage.sprite = sprites [index];
				} else {
					targetImage.enabled = false;
				}
			}
		}

		void Awake() 
		{
			// Only the first call fetches the Image and shows entry 0.
			if (targetImage == null) {
				targetImage = gameObject.GetComponent<Image> ();
				Set (0);
			}
		}
	}
}
