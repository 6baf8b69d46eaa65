/*
 * Draws one treasure reward row by finding its child objects by fixed path and plays its reveal
 * animation. Setting Caption, JemCount, StarMark or IsAcquired only marks the row dirty, and the
 * next Update redraws it once, so several changes in one frame cost a single redraw. Start caches
 * the animators that Show relies on, so Show must not run before Start. Cancelling Show jumps
 * every animator to its end state through a Skip trigger.
 */
namespace Forest
{

using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Priratix;

[PrefabSpecialization]
public class TreasureResult : MonoBehaviour
{
	[SerializeField]
	string caption = string.Empty;

	[SerializeField]
	int jemCount = 1;

	[SerializeField]
	bool star;

	[SerializeField]
	bool acquired;

	/// <summary>
	/// Set by each property setter and cleared by Update after a redraw.
	/// </summary>
	bool dirty;

	Animator animator;

	Animator starAnim;

	Animator jemAnim;

	public string Caption
	{
		get {
			return caption;
		}
		set {
			caption = value;
			dirty = true;
		}
	}

	public int JemCount
	{
		get {
			return jemCount;
		}
		set {
			jemCount = value;
			dirty = true;
		}
	}

	public bool StarMark
	{
		get {
			return star;
		}
		set {
			star = value;
			dirty = true;
		}
	}

	public bool IsAcquired
	{
		get {
			return acquired;
		}
		set {
			acquired = value;
			dirty = true;
		}
	}

	public ICancelableAction Show()
	{
		return new CoroutineProcessor(MainProcess());
	}

	void Start()
	{
		animator = GetComponent<Animator>();
		// These child paths must exist in the prefab; the Find result is used without a null
		// check.
		starAnim = transform.FindChild("hosyu_matome/star").GetComponent<Animator>();
		jemAnim = transform.FindChild("hosyu_matome/M_stone").GetComponent<Animator>();
		UpdateView();
	}

	void Update()
	{
		if(dirty) {
			dirty = false;
			UpdateView();
		}
	}

	void UpdateView()
	{
		UpdateCaption();
		UpdateStar();
		UpdateJem();
	}

	void UpdateCaption()
	{
		var n = transform.FindChild("hosyu_matome/Text_01").GetComponent<UnityEngine.UI.Text>();
		n.text = caption ?? string.Empty;
	}

	void UpdateStar()
	{
		var n = transform.FindChild("hosyu_matome/star/txt_star_off").gameObject;
		// The off and half marks are mutually exclusive by acquired, while the full star depends
		// only on star.
		n.SetActive(!acquired);
		n = transform.FindChild("hosyu_matome/star/txt_star_half").gameObject;
		n.SetActive(acquired);
		n = transform.FindChild("hosyu_matome/star/txt_star").gameObject;
		n.SetActive(star);
	}

	void UpdateJem()
	{
		var n = transform.FindChild("hosyu_matome/M_stone/txt_coin_off").gameObject;
		n.SetActive(true);

		n = transform.FindChild("hosyu_matome/M_stone/txt_coin").gameObject;
		// The reward coin and its get label appear only when the star is newly earned this time,
		// that is, starred but not previously acquired.
		n.SetActive(star && !acquired);

		n = transform.FindChild("hosyu_matome/M_stone/Text_syutokuzumi").gameObject;
		n.SetActive(acquired);

		n = transform.FindChild("hosyu_matome/M_stone/Text_get").gameObject;
		n.SetActive(star && !acquired);

		var num = transform.FindChild("hosyu_matome/M_stone/jemCount").GetComponent<NumericView>();
		num.SetValue(() => jemCount);
		num.Refresh();
		num.UpdateView();
	}

	IEnumerable<IAction> MainProcess()
	{
		// One shared cancel condition is used in both waits, and afterwards to decide whether to
		// skip.
		var cancelReq = new Until(() => CoroutineProcessor.Current.IsCanceled);
		animator.SetTrigger("Show");

		yield return new Or(
			new Until(()=> animator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.idle")),
			cancelReq
		);

		// Star and jem animations run together; the wait ends when both finish or on cancel.
		if(!cancelReq.IsFinished) {
			yield return new Or(
				new And(
					PlayStarAnimation(),
					PlayJemAnimation()
				),
				cancelReq
			);
		}

		if(cancelReq.IsFinished) {
			// Animators are enabled before the triggers so that the Skip transitions can run even
			// for ones not yet started.
			animator.enabled = true;
			starAnim.enabled = true;
			jemAnim.enabled = true;
			animator.SetTrigger("Skip");
			starAnim.SetTrigger("Skip");
			jemAnim.SetTrigger("Skip");
		}
	}

	IAction PlayStarAnimation()
	{
		// Without a star there is nothing to animate, so it finishes immediately.
		if(!star) {
			return Nop.Instance;
		}

		starAnim.enabled = true;
		return new Until(()=> starAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
	}

	IAction PlayJemAnimation()
	{
		// The jem animation plays only for a star that was not already acquired, matching the coin
		// shown in UpdateJem.
		if(!star || acquired) {
			return Nop.Instance;
		}

		jemAnim.enabled = true;
		return new Until(()=> jemAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
	}

	/// <summary>
	/// Keeps the editor preview in step with values edited in the Inspector.
	/// </summary>
	void OnValidate()
	{
		UpdateView();
	}

	void OnRefresh()
	{
		UpdateView();
	}
}

} // namespace Forest
