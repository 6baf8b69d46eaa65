/*
 * Plays the post-battle result sequence, and only for a won game. It loads the result bundles with
 * the retry-until-success loader, then prepares the live-broadcast overlay, the treasure menu and
 * the statistics menu, and shows the menus one after another under the result BGM. Both menus are
 * fully set up before the fade-in. The statistics object stays inactive until the treasure
 * presentation has finished, so only one of the two is visible at a time.
 */
using System.Collections.Generic;
using Priratix;
using UnityEngine;

namespace Forest
{
	public class ResultScene : SceneBase
	{
		private ScoreSheet scoreSheet;
		public ResultScene( Party party, ScoreSheet scoreSheet )
		{
			this.scoreSheet = scoreSheet;
		}
		public override string Name { get { return "Result"; } }
		[DebugEntity( Caption = "スコアシート", Separate = true, Order = 100 )]
		public ScoreSheet ScoreSheet { get { return this.scoreSheet; } }

		protected override IEnumerable<IAction> Main()
		{
			// Any result other than Win ends the scene at once, with no loading, no throbber and
			// no fade.
			if( scoreSheet.Result != GameResult.Win ) yield break;

			Throbber.Instance.Open();
			BackButton.Instance.gameObject.SetActive( false );

			// This waits until both bundles have loaded; a failed download shows a retry dialog
			// instead of ending the scene.
			yield return this.LoadAssetBundlesWithInfiniteRetry( "ui/result", "gameview" );

			// 生放送用UI //
			IAction<GameObject> uiOnLive = LoadAsset<GameObject>( "ui/veldanix", "nico_onlive" );
			yield return uiOnLive;
			// The overlay is created hidden and only handed to VeldaNixManager, which is cleared
			// again at the end of Main.
			GameObject OnLiveUI = InstantiateGameObject( uiOnLive.Result, GlobalView.Instance.UIRoot, "nico_onlive" );
			OnLiveUI.SetActive( false );
			VeldaNixManager.instance.NicoOnLive = OnLiveUI;

			// リザルトメニュー（宝箱部分）の読み込み指示
			IAction<GameObject> uiLoad1 = this.LoadAsset<GameObject>( "ui/result", "menu_result_01_new" );
			// リザルトメニュー（統計表）の読み込み指示
			IAction<GameObject> uiLoad2 = this.LoadAsset<GameObject>( "ui/result", "menu_result_02" );
			// それぞれの読み込み完了を待機
			yield return new And( uiLoad1, uiLoad2 );

			// リザルト用エフェクトオブジェクトを読み込み
			IAction<GameObject> animObjPrefabLoading = this.LoadAsset<GameObject>( "gameview", "AnimObj" );
			yield return animObjPrefabLoading;
			GameObject animObjPrefab = animObjPrefabLoading.Result;

			// ジェム獲得SE
			yield return PropertyManager.Instance.SEPropertySheet.Records["gain_gem"].LoadAssetWithAppend( this );

			// リザルトメニュー（宝箱部分）の生成
			GameObject obj1 = this.InstantiateGameObject( uiLoad1.Result, GlobalView.Instance.UIRoot, "menu_result_01_new" );
			// リザルトメニュー（統計表）の生成
			GameObject obj2 = this.InstantiateGameObject( uiLoad2.Result, GlobalView.Instance.UIRoot, "menu_result_02" );
			// リザルトメニュー用コンポーネントの取得
			TreasureGettingUINew resultMenu1 = obj1.GetComponent<TreasureGettingUINew>();
			ResultMenu resultMenu2 = obj2.GetComponent<ResultMenu>();
			// メニュー初期化が終わるまで待機
			yield return resultMenu1.Setup( this, this.scoreSheet );
			yield return resultMenu2.Setup( this, this.scoreSheet, animObjPrefab );
			// 統計表は、演出中は非表示
			obj2.SetActive( false );

			// リザルトBGM
			yield return PropertyManager.Instance.BGMPropertySheet.Records["result"].LoadWithAppend( this );
			SoundManager.Instance.PlayBGM( "result" );

			// スロボの元アニメーションがいきなり始まる為、暗転を入れる
			Throbber.Instance.Close();
			yield return Fade.In( 0.3f );

			// 宝箱と獲得ジェム、ドロップカードの演出を再生
			yield return resultMenu1.Play();
			// The treasure menu is hidden before the statistics menu is activated, so the two
			// never show together.
			obj1.SetActive( false );

			// 統計表を表示
			obj2.SetActive( true );

			// 統計表の再生
			yield return resultMenu2.Play();

			// シーンから抜ける演出を入れる
			yield return Fade.Out( UnityEngine.Color.black, 0.3f );

			VeldaNixManager.instance.NicoOnLive = null;
		}
	}
}
