/*
 * Acts as a waitable step that shows a unit's awakening with a pop animation and text animations,
 * and finishes when the next button is pressed. Awake caches the unit's starting transform and
 * wires the button, so PlayAnimations and Reset rely on Awake having run. Reset puts the unit back
 * and disables the animators so the same menu can be played again.
 */
namespace Forest
{
using UnityEngine;
using System.Collections.Generic;
using Priratix;

public class UnitAwakeMenu : MonoBehaviour, IAction
{
	Vector3 initalPosition;
	Quaternion initalRotation;
	Vector3 initalScale;

	/// <summary>
	/// Set only by the next button and cleared by Reset.
	/// </summary>
	public bool IsFinished { get; private set; }

	[SerializeField]
	GameObject unitRoot;

	[SerializeField]
	List<Animator> textAnimators;

	Animator unitAnimator;

	[SerializeField]
	PrefabReference tweetButtonRef;

	public GameObject UnitRoot { get { return unitRoot; } }

	public Animator unitAnimation { get { return unitAnimator; } }

	public TweetButton Tweet { get { return tweetButtonRef.Body.GetComponent<TweetButton>(); } }
	
	public void PlayAnimations()
	{
		unitAnimator.enabled = true;
		// Both the unit and the texts restart from time 0, so repeated plays start from the
		// beginning.
		unitAnimator.Play("pop", 0, 0);
		foreach(var animator in textAnimators) {
			animator.enabled = true;
			animator.Play("start", 0, 0);
		}
	}

	public void Reset()
	{
		IsFinished = false;
		unitAnimator.enabled = false;
		// Restores the pose cached in Awake, undoing whatever the pop animation left on the
		// transform.
		unitAnimator.transform.localPosition = initalPosition;
		unitAnimator.transform.localRotation = initalRotation;
		unitAnimator.transform.localScale = initalScale;
		textAnimators.ForEach(animator => animator.enabled = false);
	}

	void Awake()
	{
		IsFinished = false;
		var button = transform.FindChild("button_next").GetComponent<UnityEngine.UI.Button>();
		button.onClick.AddListener(ToNext);

		unitAnimator = unitRoot.GetComponent<Animator>();
		initalPosition = unitAnimator.transform.localPosition;
		initalRotation = unitAnimator.transform.localRotation;
		initalScale = unitAnimator.transform.localScale;
	}

	/// <summary>
	/// Marks the step done; whoever waits on this action moves on.
	/// </summary>
	void ToNext()
	{
		IsFinished = true;
		SoundManager.Instance.PlaySE("enter");
	}
}

} // namespace Forest
