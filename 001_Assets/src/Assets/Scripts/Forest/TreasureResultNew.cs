/*
 * Shows one treasure row like TreasureResult, but every visual part is a serialized reference or
 * list that may contain nulls, which are skipped. Property setters only mark the row dirty, and
 * Update redraws it once on the next frame. Star chooses between the achieve on and off groups,
 * and acquired chooses between the getting groups. Play animates a starred row, or holds a
 * non-starred row briefly, and on cancel snaps the animations to their last frame.
 */
namespace Forest
{

using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Priratix;

[PrefabSpecialization]
public class TreasureResultNew : MonoBehaviour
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
	/// Optional; when it is null the caption is not drawn.
	/// </summary>
	[SerializeField, Unduplicatable]
	UnityEngine.UI.Text textComponent;

	[SerializeField, Unduplicatable]
	NumericView numericView;

	[SerializeField, Unduplicatable]
	List<GameObject> achieveOnGroup;

	[SerializeField, Unduplicatable]
	List<GameObject> achieveOffGroup;

	[SerializeField, Unduplicatable]
	List<GameObject> gettingOnGroup;

	[SerializeField, Unduplicatable]
	List<GameObject> gettingOffGroup;

	[SerializeField, Unduplicatable]
	GameObject unitGettingView;

	[SerializeField, Unduplicatable]
	MeshFilter unitMeshFilter;

	[SerializeField, Unduplicatable]
	ColoredModel unitColor;

	[SerializeField, Unduplicatable]
	List<Animator> achievementAnims;

	[SerializeField, Unduplicatable]
	List<Animator> gettingAnims;

	[SerializeField, Unduplicatable]
	GameObject starRoot;

	bool dirty;

	public string Caption {
		get {
			return caption;
		}
		set {
			caption = value;
			dirty = true;
		}
	}

	public int JemCount {
		get {
			return jemCount;
		}
		set {
			jemCount = value;
			dirty = true;
		}
	}

	public bool StarMark {
		get {
			return star;
		}
		set {
			star = value;
			dirty = true;
		}
	}

	/// <summary>
	/// Write-only; it toggles the star root directly instead of setting the dirty flag.
	/// </summary>
	public bool StarView {
		set {
			starRoot.SetActive(value);
		}
	}

	public bool IsAcquired {
		get {
			return acquired;
		}
		set {
			acquired = value;
			dirty = true;
		}
	}

	public MeshFilter UnitMeshFilter { get { return unitMeshFilter; } }

	public ColoredModel UnitColor { get { return unitColor; } }

	public GameObject UnitGettingView { get { return unitGettingView; } }

	public ICancelableAction Play()
	{
		return new CoroutineProcessor(MainProcess());
	}

	void Start()
	{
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
		if(textComponent == null) {
			return;
		}
		textComponent.text = caption ?? string.Empty;
	}

	void UpdateStar()
	{
		// Unlike TreasureResult, star visibility here depends on star alone and not on acquired.
		foreach(var ge in achieveOnGroup) {
			if(ge == null) {
				continue;
			}
			ge.SetActive(star);
		}

		foreach(var ge in achieveOffGroup) {
			if(ge == null) {
				continue;
			}
			ge.SetActive(!star);
		}
	}

	void UpdateJem()
	{
		foreach(var ge in gettingOnGroup) {
			if(ge == null) {
				continue;
			}
			// The getting-on group is shown only while the reward has not been acquired before.
			ge.SetActive(!acquired);
		}

		foreach(var ge in gettingOffGroup) {
			if(ge == null) {
				continue;
			}
			ge.SetActive(acquired);
		}

		if(numericView != null) {
			// The view is bound to a delegate that reads jemCount, then refreshed at once so the
			// number shows without waiting.
			numericView.SetValue(() => jemCount);
			numericView.Refresh();
			numericView.UpdateView();
		}
	}

	IEnumerable<IAction> MainProcess()
	{
		if(star) {
			var allAnims = new LinkedList<Animator>();
			foreach(var anim in achievementAnims) {
				// Only active animators are enabled and waited on, so a hidden part such as an
				// inactive unit view never stalls the wait.
				if(anim == null || !anim.gameObject.activeInHierarchy) {
					continue;
				}
				anim.enabled = true;
				allAnims.AddLast(anim);
			}

			// Already acquired rewards do not replay their getting animations.
			if(!acquired) {
				foreach(var anim in gettingAnims) {
					if(anim == null || !anim.gameObject.activeInHierarchy) {
						continue;
					}
					anim.enabled = true;
					allAnims.AddLast(anim);
				}
			}

			// With no active animators the list is empty, All returns true, and the wait ends at
			// once.
			yield return new Until(()=> allAnims.All(anim => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f) || CoroutineProcessor.Current.IsCanceled);
			if(CoroutineProcessor.Current.IsCanceled) {
				foreach(var anim in achievementAnims) {
					if(anim == null) {
						continue;
					}
					// Restarts the current state at normalized time 1, its last frame; this covers
					// every non-null animator, including ones skipped as inactive.
					anim.Play(anim.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, 1);
				}

				if(star && !acquired) {
					foreach(var anim in gettingAnims) {
						if(anim == null) {
							continue;
						}
						anim.Play(anim.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, 1);
					}
				}
			}
		} else {
			// A non-starred row still takes half a second of unscaled time, so the rows reveal one
			// after another even when the game is paused.
			var timer = new UnscaledTimer(0.5f);
			yield return new Until(()=> (timer.IsFinished || CoroutineProcessor.Current.IsCanceled));
		}
	}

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
