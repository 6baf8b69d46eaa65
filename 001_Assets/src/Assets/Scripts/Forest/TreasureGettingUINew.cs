/*
 * Drives the treasure reward window shown after a level is cleared, using three treasure rows that
 * are configured first and then animated in sequence. Setup must run before Play: its coroutine
 * fills each TreasureResultNew from the ScoreSheet and, for the third row only, may load a unit
 * preview model. Play opens the window, plays each row in order, then waits for the button.
 * OnButtonPressed has two roles through shared flags: before the rows finish it cancels the
 * running coroutine to skip ahead, and afterwards it records the press that ends Play.
 */
namespace Forest
{

using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Priratix;


public class TreasureGettingUINew : MonoBehaviour
{
	[SerializeField]
	Animator windowAnim = null;

	[SerializeField]
	Animator congratsAnim = null;

	[SerializeField]
	List<PrefabReference> items = null;

	[SerializeField]
	UnityEngine.UI.Text buttonText = null;

	Scene ownerScene;

	ScoreSheet score;

	/// <summary>
	/// Kept so OnButtonPressed can cancel the Play coroutine.
	/// </summary>
	CoroutineProcessor coroutine;

	TreasureResultNew[] treasures;

	bool nextButtonEnabled;

	bool nextButtonPressed;

	public Scene OwnerScene { get { return ownerScene; } }

	public ScoreSheet ScoreSheet { get { return score; } }

	public IAction Setup(Scene ownerScene, ScoreSheet score)
	{
		this.ownerScene = ownerScene;
		this.score = score;
		return new CoroutineProcessor(SetupProcess());
	}

	public IAction Play()
	{
		coroutine = new CoroutineProcessor(MainProcess());
		return coroutine;
	}

	public void OnButtonPressed()
	{
		// Once enabled, a press only sets the flag that MainProcess polls.
		if(nextButtonEnabled) {
			SoundManager.Instance.PlaySE("enter");
			nextButtonPressed = true;
		} else if(coroutine != null) {
			coroutine.Cancel();
		}
	}

	IEnumerable<IAction> SetupProcess()
	{
		treasures = new TreasureResultNew[3];
		for(int i = 0; i < 3; ++i) {
			var prefabRef = items[i];
			var treasureResult = (TreasureResultNew)prefabRef.GetSpecializationComponent();
			var layoutElement = prefabRef.GetComponent<UnityEngine.UI.LayoutElement>();
			// Bit i of the star masks belongs to row i; with StarMask 5 (binary 101), rows 0 and 2
			// are starred and row 1 is not.
			treasureResult.JemCount = score.Level.jems[i];
			treasureResult.StarMark = (score.StarMask & (1 << i)) != 0;
			// IsAcquired comes from the previous clear, so it marks rewards that were already
			// earned before this play.
			treasureResult.IsAcquired = (score.PreviousClearInfo.StarMask & (1 << i)) != 0;
			treasureResult.UnitGettingView.SetActive(i == 2 && score.Level.Treasure != null);
			if(i == 2) {
				treasureResult.Caption = GetTreasureCaption();
				var lines = StringUtility.CountLines(treasureResult.Caption);
				var textHeight = lines > 1 ? 110 : 80;
				layoutElement.preferredHeight = i == 2 && score.Level.Treasure != null ? 150 : textHeight;

				if(score.Level.Treasure != null) {
					// The coroutine suspends here until the asset load action finishes, and only
					// then reads its Result.
					var modelLoading = ownerScene.LoadAsset<GameObject>("units", score.Level.Treasure.previewModel);
					yield return modelLoading;
					var modelPrefab = modelLoading.Result;
					treasureResult.UnitMeshFilter.sharedMesh = modelPrefab.GetComponent<MeshFilter>().sharedMesh;
					var coloredModel = treasureResult.UnitColor;
					if(treasureResult.IsAcquired) {
						// An already earned unit is tinted gray.
						coloredModel.Color = Color.gray;
					}
				}
			}

			treasures[i] = treasureResult;
		}

		buttonText.text = "スキップ";

		// Resets both flags so the button skips first and cannot finish the flow early.
		nextButtonEnabled = false;
		nextButtonPressed = false;
	}

	IEnumerable<IAction> MainProcess()
	{
		SoundManager.Instance.PlaySE("open");
		congratsAnim.enabled = true;

		windowAnim.Play(Animator.StringToHash("In"));
		// Waits for both the window to reach its InWait state and the congratulation animation to
		// finish one full pass.
		yield return new And(
			new Until(()=> {
				return  windowAnim.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.InWait");
			}),
			new Until(()=> {
				return congratsAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f;
			})
		);

		for(int i = 0; i < 3; ++i) {
			var treasureAction = treasures[i].Play();
			// Each row waits for its own action or for cancellation; once cancellation is
			// reported, each remaining row is started and cancelled straight away, so it lands on
			// its end state.
			yield return new Until(()=> treasureAction.IsFinished || CoroutineProcessor.Current.IsCanceled);
			if(CoroutineProcessor.Current.IsCanceled) {
				treasureAction.Cancel();
			}
		}

		var wait = new UnscaledTimer(0.2f);
		yield return new Until(()=> wait.IsFinished || CoroutineProcessor.Current.IsCanceled);
		buttonText.text = "次へ";

		nextButtonEnabled = true;
		// Button presses now only set the flag checked here.
		yield return new Until(()=> nextButtonPressed);
	}

	string GetTreasureCaption()
	{
		// The caption is the third text of the level's message.
		var message = MessageManager.Instance.Messages[score.Level.symbol];
		return message.Texts[2].Tokens.ToPlainText();
	}
}

} // namespace Forest
