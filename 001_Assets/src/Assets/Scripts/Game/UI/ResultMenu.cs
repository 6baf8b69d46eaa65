/*
 * Result screen that counts up earned experience, slides in the boost and experience plates, then
 * feeds experience to each party member's result panel. Setup stores the scene and score and
 * prepares the views and panels in SetupProcess. Play, called after setup, runs MainProcess. One
 * button serves two roles: before nextButtonEnabled it cancels the coroutine to fast-forward the
 * sequence, and afterwards it confirms and ends MainProcess.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

using Priratix;

namespace Forest
{
	/// <summary>
	/// 結果画面のメニューコンポーネント.
	/// </summary>
	public class ResultMenu : MonoBehaviour
	{
		/// <summary>
		/// セルが滑り込む演出のアクション. スキップできます.
		/// </summary>
		private class SlideInAction : IAction, ICancelableAction
		{
			/// <summary>
			/// 演出を行うアニメータ.
			/// </summary>
			private Animator animator;
			
			/// <summary>
			/// 動作の完了を取得.
			/// </summary>
			public bool IsFinished { get { return animator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.idle"); } }
			
			/// <summary>
			/// 動作をキャンセル.
			/// </summary>
			public void Cancel()
			{
				// The Skip trigger moves the animator ahead; completion is still detected by
				// reaching the idle state.
				animator.SetTrigger("Skip");
			}
			
			/// <summary>
			/// このアクションの動作を開始するコンストラクタです.
			/// </summary>
			public SlideInAction(Animator animator)
			{
				this.animator = animator;
				// Constructing the action starts the slide immediately through the Show trigger.
				animator.SetTrigger("Show");
			}
		}
		
		/// <summary>
		/// Unity の Update メソッドです.
		/// </summary>
		void Update()
		{
			if(expDrumRoll != null)
			{
				// The drum roll advances only when this component's Update calls it.
				expDrumRoll.Update();
			}
		}
		
		/// <summary>
		/// メニューのデータをセットアップします.
		/// </summary>
		/// <param name="ownerScene">データを読み込む際の、データの所有者.</param>
		/// <param name="score">表示する結果.</param>
		public IAction Setup(Scene ownerScene, ScoreSheet score, GameObject animObjPrefab)
		{
			this.ownerScene = ownerScene;
			this.score = score;
			return new CoroutineProcessor(SetupProcess(animObjPrefab));
		}
		
		private IEnumerable<IAction> SetupProcess(GameObject animObjPrefab)
		{
			// ドラムロール式.
			var baseExp = score.Level.exp[(int)score.Difficulty];
			// Each enabled boost adds the base amount again. A base of 100 gives 300 with both
			// boosts and 200 with one.
			int exp = baseExp;
			if(score.BonusBoostIsEnabled)
			{
				exp += baseExp;
			}
			if(score.ExpBoostIsEnabled)
			{
				exp += baseExp;
			}
			expDrumRoll = new DrumRollNumeric(exp);
			
			expView = transform.FindChild("window_result/message_plate/oya3/TotalExp/number").GetComponent<NumericView>();
			// The view reads the drum roll's current value through a getter, so it shows the
			// count-up as it advances.
			expView.SetValue(() => expDrumRoll.CurrentValue);
			
			transform.FindChild("window_result/message_plate/oya1").gameObject.SetActive(score.BonusBoostIsEnabled);
			transform.FindChild("window_result/message_plate/oya2").gameObject.SetActive(score.ExpBoostIsEnabled);
			
			animators = new Animator[3];
			for(int i = 0; i < 3; i ++)
			{
				// animators[0..2] come from the first child of plates oya1, oya2 and oya3. They
				// match the bonus, experience-boost and total-experience slides in MainProcess.
				animators[i] = transform.FindChild("window_result/message_plate/oya" + (i + 1)).GetChild(0).GetComponent<Animator>();
			}
			
			units = new UnitResult[Party.NumberOfMembers];
			for(int i = 0; i < Party.NumberOfMembers; i ++)
			{
				var prefabRef = transform.FindChild("parts_result_0" + (i + 1)).GetComponent<PrefabReference>();
				units[i] = (UnitResult)prefabRef.GetSpecializationComponent();
				var unitScore = score.Units[i];
				// Unit panels are set up one after another, each from the score entry at the same
				// index.
				yield return units[i].Setup(ownerScene, unitScore, animObjPrefab);
			}
			
			buttonText = transform.FindChild("menu_next/button_next/text").GetComponent<Text>();
			// The button starts as a skip button with next disabled; MainProcess relabels it at
			// the end.
			buttonText.text = "スキップ";
			nextButtonEnabled = false;
			nextButtonPressed = false;
		}
		
		/// <summary>
		/// メニューに表示する動作をはじめます.
		/// </summary>
		public IAction Play()
		{
			coroutine = new CoroutineProcessor(MainProcess());
			return coroutine;
		}
		
		/// <summary>
		/// メインの動作.
		/// </summary>
		private IEnumerable<IAction> MainProcess()
		{
			// cancelReq finishes once the running processor reports IsCanceled. Pairing it with
			// each wait in an Or lets a cancel end that wait and every later one at once.
			var cancelReq = new Until(() => CoroutineProcessor.Current.IsCanceled);
			
			SoundManager.Instance.PlaySE("open");
			var windowAnim = transform.FindChild("window_result").GetComponent<Animator>();
			windowAnim.Play(Animator.StringToHash("In"));
			yield return new Until(() => windowAnim.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.InWait"));
			
			// セルが滑り込む演出.
			// ボーナスブーストが有効か.
			if(score.BonusBoostIsEnabled)
			{
				var sliding = new SlideInAction(animators[0]);
				yield return new Or(sliding, cancelReq);
				// If the wait ended by cancel, the slide is forced ahead with Skip.
				if(cancelReq.IsFinished)
				{
					sliding.Cancel();
				}
				yield return new Or(new Timer(0.5f), cancelReq);
			}
			// 美味しいパンブーストが有効か.
			if(score.ExpBoostIsEnabled)
			{
				var sliding = new SlideInAction(animators[1]);
				yield return new Or(sliding, cancelReq);
				if(cancelReq.IsFinished)
				{
					sliding.Cancel();
				}
				yield return new Or(new Timer(0.5f), cancelReq);
			}
			
			// 経験値.
			{
				var sliding = new SlideInAction(animators[2]);
				yield return new Or(sliding, cancelReq);
				if(cancelReq.IsFinished)
				{
					sliding.Cancel();
				}
				// The total-experience plate always slides in and gets a longer 1 second pause.
				yield return new Or(new Timer(1f), cancelReq);
			}
			
			var seHandle = SoundManager.Instance.PlaySE("get_exp");
			var actions = new LinkedList<ICancelableAction>();
			for(int i = 0; i < Party.NumberOfMembers; i ++)
			{
				actions.AddLast(units[i].SupplyExp());
			}
			// Every unit's SupplyExp action is started first, then all are waited on together as
			// one And, which a cancel can cut short.
			yield return new Or(
				new And(actions.Cast<IAction>()),
				cancelReq
			);
			if(seHandle != null){
				seHandle.Stop();
			}
			if(cancelReq.IsFinished)
			{
				// On cancel, every supply action also gets Cancel.
				foreach(var act in actions)
				{
					act.Cancel();
				}
			}
			yield return new Or(new Timer(0.5f), cancelReq);
			
			buttonText.text = "次へ";
			nextButtonEnabled = true;
			// This last wait ignores cancelReq, so only a press after nextButtonEnabled ends
			// MainProcess.
			yield return new Until(()=> nextButtonPressed);
		}
		
		/// <summary>
		/// レベルのメッセージから表示用の文字列を取得します.
		/// </summary>
		/// <returns>The treasure caption.</returns>
		string GetTreasureCaption()
		{
			// The caption is the text at index 2 of the message keyed by the level's symbol, taken
			// as plain text.
			var displayText =
				MessageManager.Instance.Messages[score.Level.symbol].Texts[2];
			return displayText.Tokens.ToPlainText();
		}
		
		/// <summary>
		/// 所有者となる <see cref="Scene"/>.
		/// </summary>
		public Scene OwnerScene { get { return ownerScene; } }
		
		/// <summary>
		/// 表示する結果.
		/// </summary>
		public ScoreSheet ScoreSheet { get { return score; } }
		
		/// <summary>
		/// 「次へ」ボタンが押された際.
		/// </summary>
		public void OnButtonPressed()
		{
			// Before the sequence reaches its end, a press cancels the coroutine instead, which
			// fast-forwards the remaining waits.
			if(nextButtonEnabled)
			{
				SoundManager.Instance.PlaySE("enter");
				nextButtonPressed = true;
			}
			else if(coroutine != null)
			{
				coroutine.Cancel();
			}
		}
		
		/// <summary>
		/// データの所有者となる <see cref="Scene"/>.
		/// </summary>
		private Scene ownerScene;
		
		/// <summary>
		/// 表示している結果.
		/// </summary>
		private ScoreSheet score;
		
		/// <summary>
		/// <see cref="MainProcess"/> 等を実行しているコルーチン.
		/// スキップする際になどに利用する.
		/// </summary>
		private CoroutineProcessor coroutine;
		
		private DrumRollNumeric expDrumRoll;
		private NumericView expView;
		
		private Animator[] animators;
		
		/// <summary>
		/// ユニットの情報.
		/// </summary>
		private UnitResult[] units;
		
		private Text buttonText;
		/// <summary>
		/// nextButtonEnabled switches OnButtonPressed from cancel to confirm; nextButtonPressed
		/// ends the final wait in MainProcess.
		/// </summary>
		private bool nextButtonEnabled;
		private bool nextButtonPressed;
	}
}
