/*
 * Shows a confirmation window for boosting a stage and reports Ok or Cancel. Awake wires both
 * buttons, maps the difficulty plates and hides the object, and Open fills the text, plate and
 * stars for one quest and plays the "In" animation. A click stores the result, disables both
 * buttons and plays "Out". Update hides the object once a result exists and the animator has
 * reached the OutWait state, which is also when IsFinished turns true for callers polling it as an
 * action.
 */
namespace Forest
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using Text = UnityEngine.UI.Text;
	using Priratix;

	public class
	BoostStartConfirm : MonoBehaviour, IAction, IAction<BoostStartConfirm.MenuResult>
	{
		public bool
		IsFinished {
			get {
				AnimatorStateInfo info = windowAnimator.GetCurrentAnimatorStateInfo( 0 );

				// A result alone is not enough; the window counts as finished only after the Out
				// animation has reached the OutWait state.
				return Result != MenuResult.None &&
						info.fullPathHash == Animator.StringToHash( "Base Layer.OutWait" );
			}
		}

		public MenuResult
		Result {
			get;
			private set;
		}

		public void
		Open( int chapter, string level, Difficulty difficulty )
		{
			Result = MenuResult.None;
			SetButtonState( true );
			QuestProperty quest = PropertyManager.Instance.QuestPropertySheet.Records[level];
			Message msg = MessageManager.Instance.Messages["boost_confirm"];
			int boostJemCost = PropertyManager.Instance.JemCostPropertySheet.Records["boost"].jemCost;
			// The message tokens receive two values: the quest's cost at the chosen difficulty,
			// then the boost jem cost.
			introduction.text = msg.Texts[0].Tokens.ToRichText( new string[]{ quest.Cost(difficulty).ToString(), boostJemCost.ToString() });

			difficultyObjects[difficulty].Item2.text = quest.name;
			foreach( KeyValuePair<Difficulty, Tuple<GameObject, Text>> pair in difficultyObjects ){
				pair.Value.Item1.SetActive( pair.Key == difficulty );
			}

			// Bits 0 to 2 of the clear mask light the three stars, and with no clear record all
			// stay off; for example a mask of 5 (binary 101) lights the first and third stars.
			int starMask = 0;
			if( UserDataManager.Instance.StageClearInfos.ContainsKey( quest.symbol ) ){
				StageClearInfo info = UserDataManager.Instance.StageClearInfos[quest.symbol];
				starMask = info.GetLevelClearInfo( difficulty ).StarMask;
			}

			starSprites[0].Set( 0 < (starMask & (1<<0))? 1 : 0 );
			starSprites[1].Set( 0 < (starMask & (1<<1))? 1 : 0 );
			starSprites[2].Set( 0 < (starMask & (1<<2))? 1 : 0 );

			// Moving to last sibling draws the window above its sibling UI before it becomes
			// visible.
			gameObject.transform.SetAsLastSibling();
			gameObject.SetActive( true );
			windowAnimator.Play("In");
			SoundManager.Instance.PlaySE( "open" );
		}

		public void
		Close()
		{
			windowAnimator.Play("Out");
			SoundManager.Instance.PlaySE( "close" );
		}

		void
		Update()
		{
			if( IsFinished ){
				gameObject.SetActive( false );
			}
		}

		void
		Awake()
		{
			Message msg = MessageManager.Instance.Messages["boost_confirm"];
					
			ButtonCallback<MenuResult> callback = new ButtonCallback<MenuResult>(){Parameter = MenuResult.Ok};
			callback.OnClicked += OnClicked;
			okButton.onClick.AddListener( callback.Callback );
			SetButtonText( okButton.transform, "layout/text", msg.Texts[1].Tokens.GetPage(1).ToPlainText() );

			callback = new ButtonCallback<MenuResult>(){Parameter = MenuResult.Cancel};
			callback.OnClicked += OnClicked;
			cancelButton.onClick.AddListener( callback.Callback );
			SetButtonText( cancelButton.transform, "text", msg.Texts[1].Tokens.GetPage(0).ToPlainText() );

			// Plates are matched to difficulties by their order in the serialized list, so they
			// must be listed as Normal, Hard, Hell; a fourth plate would index past this array.
			Difficulty[] difficulties = new Difficulty[]{ Difficulty.Normal, Difficulty.Hard, Difficulty.Hell };
			int count = 0;
			difficultyObjects = new Dictionary<Difficulty, Tuple<GameObject, Text>>( 3 );
			foreach( GameObject plate in difficultyPlates ){
				Text text = plate.transform.FindChild("txt_stagename").GetComponent<Text>();
				Tuple<GameObject, Text> objs = new Tuple<GameObject, Text>( plate, text );
				difficultyObjects.Add( difficulties[count], objs );
				++count;
			}
			// The animator is taken from the child named "window", replacing any serialized value.
			windowAnimator = transform.FindChild("window").GetComponent<Animator>();

			Result = MenuResult.None;
			SetButtonState( true );
			gameObject.SetActive( false );
		}

		void
		SetButtonText( Transform transform, string dir, string text )
		{
			Transform textObjectRoot = transform.FindChild(dir);
			if( textObjectRoot != null ){
				Text buttonText = textObjectRoot.gameObject.GetComponent<Text>();
				buttonText.text = text;
			}
		}

		void
		OnClicked( MenuResult result )
		{
			Result = result;
			// Disabling both buttons at once keeps a second click from overwriting the result
			// while the window closes.
			SetButtonState( false );
			switch( result ){
			case MenuResult.Ok:
				SoundManager.Instance.PlaySE( "enter" );
				break;
			case MenuResult.Cancel:
				SoundManager.Instance.PlaySE( "back" );
				break;
			}
			Close();
		}

		void
		SetButtonState( bool state )
		{
			okButton.enabled = state;
			cancelButton.enabled = state;
		}

		public enum
		MenuResult
		{
			None = 0,
			Ok,
			Cancel
		}

		#pragma warning disable 0649
		[SerializeField] private Button okButton = null;
		[SerializeField] private Button cancelButton = null;
		[SerializeField] private Animator windowAnimator = null;
		[SerializeField] List<SpriteSwitcher> starSprites = null;
		[SerializeField] List<GameObject> difficultyPlates = null;
		[SerializeField] Text introduction = null;
		#pragma warning restore 0649
		Dictionary<Difficulty, Tuple<GameObject, Text>> difficultyObjects = null;
	}
}
