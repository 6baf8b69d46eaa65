/*
 * Shows a one-time scenario message tied to an event flag. If the flag is already set, nothing
 * happens. Otherwise the HUD is hidden, the sound effects load, a message window opens and is
 * awaited, and the flag is set only after the closing fade. The static helpers map a chapter
 * number to its flag and find the first chapter not yet cleared on Normal.
 */
using System.Collections.Generic;
using System.Linq;
using Priratix;
using UnityEngine;

namespace Forest
{
	public class ScenarioEventScene : SceneBase
	{
		private string messageLabel;
		private EventFlags eventFlag;
		public ScenarioEventScene( EventFlags eventFlag, string messageLabel )
		{
			this.messageLabel = messageLabel;
			this.eventFlag = eventFlag;
		}
		public static EventFlags GetChapterEventFlag( int chapter )
		{
			int begin = 0;
			// Chapter numbers start at 1, so chapter 1 maps to flag value 0 and chapter 3 to flag
			// value 2.
			return (EventFlags)( begin + chapter-1 );
		}
		public static int GetCurrentChapter()
		{
			var chapters = PropertyManager.Instance.ChapterPropertySheet.Records.Count();
			var infos = UserDataManager.Instance.StageClearInfos;
			// Returns the first chapter, counting from 1, that is not cleared on Normal. For
			// example, with 5 chapters and only chapters 1 and 2 cleared it returns 3; with all
			// cleared it returns the count, 5; with zero chapters it returns 0.
			for( int i = 1; i <= chapters; i++ )
			{
				if( infos.TestChapterCleared( i, Difficulty.Normal ) ) { continue; }
				return i;
			}
			return chapters;
		}
		public override string Name { get { return "ScenearioEvent"; } }

		protected override IEnumerable<IAction> Main()
		{
			if( UserDataManager.Instance.BasicInfo.GetEventFlag( this.eventFlag ) ) yield break;

			var se = PropertyManager.Instance.SEPropertySheet.Records;
			var enterProperty = se["enter"];
			var openProperty = se["open"];
			var closeProperty = se["close"];

			BackButton.Instance.gameObject.SetActive( false );

			// common HUD 非表示
			bool hudState = CommonHUD.Instance.gameObject.activeSelf;
			// The HUD's previous active state is saved first, so the end of Main restores that
			// state rather than forcing the HUD on.
			CommonHUD.Instance.gameObject.SetActive( false );

			// 生放送用UI //
			IAction<GameObject> uiOnLive = LoadAsset<GameObject>( "ui/veldanix", "nico_onlive" );
			yield return uiOnLive;
			GameObject OnLiveUI = InstantiateGameObject( uiOnLive.Result, GlobalView.Instance.UIRoot, "nico_onlive" );
			OnLiveUI.SetActive( false );
			VeldaNixManager.instance.NicoOnLive = OnLiveUI;

			// ＳＥの読み込み //
			yield return enterProperty.LoadAssetWithAppend( this );
			yield return openProperty.LoadAssetWithAppend( this );
			yield return closeProperty.LoadAssetWithAppend( this );

			// フェードイン //
			yield return Fade.In( 0.3f );

			// シナリオイベントの読み込み指示
			var eventAction = new CoroutineProcessor( this.Execute( this, messageLabel ) );
			// 読み込みが終わるまで待つ
			yield return eventAction;

			// フェードアウト //
			yield return Fade.Out( UnityEngine.Color.black, 0.3f );

			VeldaNixManager.instance.NicoOnLive = null;

			// フラグを立てる
			UserDataManager.Instance.BasicInfo.SetEventFlag( this.eventFlag, true );

			// common HUD 復帰
			CommonHUD.Instance.gameObject.SetActive( hudState );
		}

		private IEnumerable<IAction> Execute( Scene owner, string messageLabel )
		{
			IAction<GameObject> load = owner.LoadAsset<GameObject>( "ui/menu", "scenarioMessageWindow" );
			yield return load;

			// メッセージウインドウの生成
			GameObject obj = owner.InstantiateGameObject( load.Result, GlobalView.Instance.UIRoot );
			ScenarioMessageWindow window = obj.GetComponent<ScenarioMessageWindow>();

			// メッセージを表示
			window.Open( messageLabel );
			yield return window;
		}
	}
}
