/*
 * Drives the panel that presents a gained unit, either as new or as an upgrade, with its caption
 * sprites and shadow colours chosen by a three-level rank. A caller sets the look with SetSprite,
 * starts the pop and looping text animations with PlayAnimations, then polls IsFinished, which
 * only the button_next click sets to true. Reset clears that flag and puts the unit animator's
 * transform back to the pose captured in Awake, so the panel can be shown again.
 */
using UnityEngine;
using System.Collections.Generic;
using Priratix;
using UnityEngine.UI;

namespace Forest
{
	public class UnitGainMenu : MonoBehaviour, IAction
	{
		[SerializeField]
		private GameObject unitRoot;

		[SerializeField]
		private GameObject upgradeText;

		[SerializeField]
		private GameObject upgradeShadow;

		[SerializeField]
		private GameObject newText;

		[SerializeField]
		private GameObject newShadow;

		[SerializeField]
		private List<Animator> textAnimators;

		[SerializeField]
		private Animator unitAnimator;

		[SerializeField]
		private Color codeBgDefaultColor;

		[SerializeField]
		private Color codeBgSilverColor;

		[SerializeField]
		private Color codeBgGoldColor;

		/// <summary>
		/// Read by the caller through IAction; false after Awake and Reset, true once the next
		/// button is clicked.
		/// </summary>
		public bool IsFinished { get; private set; }

		public GameObject UnitRoot
		{
			get { return this.unitRoot; }
		}

		public TweetButton Tweet
		{
			get { return this.tweetButtonRef.Body.GetComponent<TweetButton>(); }
		}

		/// <summary>
		/// Only the chosen caption (new or upgrade) is switched on; its shadow's images are tinted,
		/// and every SpriteSwitcher under the caption gets frame 0, 1 or 2 for Default, Silver or
		/// Gold.
		/// </summary>
		public void SetSprite(DisplayText mode, bool isUpgrade)
		{
			GameObject mainText = null;
			GameObject subText = null;
			if(isUpgrade)
			{
				this.newText.SetActive(false);
				this.upgradeText.SetActive(true);
				mainText = this.upgradeText;
				subText = this.upgradeShadow;
			}
			else
			{
				this.newText.SetActive(true);
				this.upgradeText.SetActive(false);
				mainText = this.newText;
				subText = this.newShadow;
			}

			int frame = 0;
			var color = Color.white;
			switch(mode)
			{
			case DisplayText.Default:
				frame = 0;
				color = this.codeBgDefaultColor;
				break;

			case DisplayText.Silver:
				frame = 1;
				color = this.codeBgSilverColor;
				break;

			case DisplayText.Gold:
				frame = 2;
				color = this.codeBgGoldColor;
				break;
			}

			foreach(SpriteSwitcher spriteSwitcher in mainText.GetComponentsInChildren<SpriteSwitcher>())
			{
				spriteSwitcher.Set(frame);
			}

			foreach(Image image in subText.GetComponentsInChildren<Image>())
			{
				image.color = color;
			}
		}

		public void PlayAnimations()
		{
			this.unitAnimator.enabled = true;
			this.unitAnimator.Play("pop", 0, 0.0f);
			foreach(var animator in this.textAnimators)
			{
				animator.enabled = true;
				animator.Play("loop", 0, 0.0f);
			}
		}

		public void Reset()
		{
			this.IsFinished = false;
			this.unitAnimator.enabled = false;
			// The animator moves the unit during the pop, so the Awake pose is restored here
			// before the next showing.
			this.unitAnimator.transform.localPosition = this.initalPosition;
			this.unitAnimator.transform.localRotation = this.initalRotation;
			this.unitAnimator.transform.localScale = this.initalScale;
			this.textAnimators.ForEach((animator) =>
				{
					animator.enabled = false;
				});
		}

		private Vector3 initalPosition;
		private Quaternion initalRotation;
		private Vector3 initalScale;
		[SerializeField]
		private PrefabReference tweetButtonRef;

		private void Awake()
		{
			this.IsFinished = false;
			var nextButton = this.transform.FindChild("button_next").GetComponent<Button>();
			nextButton.onClick.AddListener(this.ToNext);

			// Captured once, before any animation has run, as the pose Reset returns to.
			this.initalPosition = this.unitAnimator.transform.localPosition;
			this.initalRotation = this.unitAnimator.transform.localRotation;
			this.initalScale = this.unitAnimator.transform.localScale;
		}

		private void ToNext()
		{
			this.IsFinished = true;
			SoundManager.Instance.PlaySE("enter");
		}

		public enum DisplayText
		{
			Default,
			Silver,
			Gold,
		}
	}
}
