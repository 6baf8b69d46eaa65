/*
 * Runs the title screen: it loads the title UI, waits for a tap, then logs in, and leaves only
 * once login succeeds. A first-time player, detected by the absence of the accessToken key in
 * PlayerPrefs, sees the terms-of-use window after the first tap. LoginProcess reports back through
 * the loginSuccess field. Any purchase left pending from the shop is completed before the closing
 * fade.
 */
using System.Collections.Generic;
using Priratix;
using UnityEngine;
using UnityEngine.UI;

namespace Forest
{
	/// タイトルシーン
	public class TitleScene : SceneBase
	{
		/// タッチ済みフラグ
		private bool touched;

		/// <summary>
		/// LoginProcess writes this field and Main reads it after each attempt; it is reset to
		/// false before every attempt.
		/// </summary>
		private bool loginSuccess;

		/// <summary>
		/// This is found under the UI root by the name LoginBonus and is active only while a bonus
		/// is being presented.
		/// </summary>
		private LoginBonusDialog bonusDialog;

		public TitleScene()
		{
		}

		public override string Name { get { return "Title"; } }
        protected override IEnumerable<IAction> Main()
		{
			// 定義
			var bundleList = new List<string>(){
				"ui/title",
			};

            // アセットバンドルを読み込む
            yield return this.LoadAssetBundlesWithInfiniteRetry( bundleList );

            // UIの読み込み指示
            var uiLoading1 = this.LoadAsset<GameObject>( "ui/title", "TitleUI" );
			yield return uiLoading1;
			var uiPrefab1 = uiLoading1.Result;

			// ＳＥの読み込み
			yield return PropertyManager.Instance.SEPropertySheet.Records["enter"].LoadAssetWithAppend( this );
			yield return PropertyManager.Instance.SEPropertySheet.Records["login_bonus"].LoadAssetWithAppend( this );

			// ログインボーナスウインドウを取得
			bonusDialog = GlobalView.Instance.UIRoot.transform.FindChild( "LoginBonus" ).GetComponent<LoginBonusDialog>();

			// UIの生成
			var titleUIObj = this.InstantiateGameObject( uiPrefab1, GlobalView.Instance.UIRoot, "TitleUI" );
			// Moving the title UI to the first sibling draws it behind the other children of the
			// UI root, such as the login bonus dialog.
			titleUIObj.transform.SetAsFirstSibling();
			var titleUI = titleUIObj.GetComponent<TitleUI>();

			titleUI.Touched += this.OnTouched;

			// 初回プレイのみ、規約ウインドウを利用させてから始める
			RegulationWindow regulationWindow = null;
			if( !PlayerPrefs.HasKey( "accessToken" ) )
			{
				var regulationLoad = LoadAsset<GameObject>( "ui/title", "termsofuse_window" );
				yield return regulationLoad;
				var obj = InstantiateGameObject( regulationLoad.Result, GlobalView.Instance.UIRoot );
				regulationWindow = obj.GetComponent<RegulationWindow>();
				yield return regulationWindow.Setup();
			}

			// 黒布カバー消去
			Throbber.Instance.Close();

			// フェードイン //
			yield return Fade.In( 0.3f );
			// タイトルから抜けるまでループ
			while( true )
			{
				// タッチするまで待機
				titleUI.PressStartText.gameObject.SetActive( true );
				this.touched = false;
				yield return new global::Priratix.Until( () => this.touched );
				titleUI.PressStartText.gameObject.SetActive( false );
                

                // 規約ウインドウ
                if ( regulationWindow != null )
				{
					yield return regulationWindow.Open();
					yield return regulationWindow;
					// The window is nulled after one showing, so a failed login followed by a new
					// tap does not show the terms again.
					regulationWindow = null;
				}

				// ログインを試みる
				this.loginSuccess = false;
				// If loginSuccess is still false afterwards, the loop restarts and waits for
				// another tap before trying again.
				yield return new CoroutineProcessor( this.LoginProcess() );

				// ログインできない間は先に進まない
				if( !this.loginSuccess ) continue;

				// 未書き込みの情報があれば処理を完了させる
				if( PurchaseManager.instance.IsExistPurchasingInfo() )
					yield return new CoroutineProcessor( this.ProcessingPurchasing() );

				yield return Fade.Out( UnityEngine.Color.black, 0.3f );
				yield break;
			}
		}

		private IEnumerable<IAction> LoginProcess()
		{
			IAction<int> dialog = null;
			LoginCommand login = null;
			bool retry = true;

			// The loop runs until Success, or until the user confirms deleting data after
			// UserNotFound. Network and other errors show a dialog and retry once the dialog is
			// closed.
			while( retry )
			{
				// サーバーにログインしてみる
				yield return Throbber.Instance.Open();
				login = new LoginCommand();
				yield return login;
				yield return Throbber.Instance.Close();

				// ログイン通信が成功したかどうか
				switch( login.ResultCode )
				{
				case NetworkResult.Success:
					retry = false;
					break;
				case NetworkResult.NetworkError:
					yield return MessageDialog.Open( "network_comn_force_retry" );
					break;
				case NetworkResult.UserNotFound:
					dialog = MessageDialog.Open( "network_user_not_found" );
					yield return dialog;
					// A result of 1 on both dialogs deletes accessToken and stops retrying, which
					// leaves loginSuccess false. Any other answer keeps retry true.
					if( dialog.Result == 1 )
					{
						dialog = MessageDialog.Open( "user_data_delete_confirm" );
						yield return dialog;
						if( dialog.Result == 1 )
						{
							PlayerPrefs.DeleteKey( "accessToken" );
							yield return MessageDialog.Open( "user_data_deleted" );
							retry = false;
						}
					}
					break;
				default:
					yield return MessageDialog.Open( "network_force_retry", ((int)login.ResultCode).ToString() );
					break;
				}
			}

			// 成功した場合
			if( login.ResultCode == NetworkResult.Success )
			{
				// 新規ユーザかどうか
				if( login.CreatesNewUser )
				{
					// New users get an account through CreateCommand and a session ID, but no
					// login bonus presentation.
					var create = NetworkCommandHelper.ExecuteCommand( () => new CreateCommand() );
					yield return create;
					var ret = create.Result;
					if( ret.ResultCode == NetworkResult.Success )
					{
						// アカウントの作成成功後はセッションIDを保持しておく
						ExecuteServerCodeCommand.SessionID = ret.AssignedSessionID;
						this.loginSuccess = true;
					}
				}
				else
				{
					// ゲームを開始
					var startGame = NetworkCommandHelper.ExecuteCommand( () => new StartGameCommand() );
					yield return startGame;
					var ret = startGame.Result;

					if( ret.ResultCode == NetworkResult.Success )
					{
						// セッションIDを保持しておく
						ExecuteServerCodeCommand.SessionID = ret.AssignedSessionID;
						// The bonus dialog is activated only for a positive bonus and deactivated
						// after its Open action completes.
						if( ret.GainLoginBonus > 0 )
						{
							// ログインボーナス演出を行う
							bonusDialog.gameObject.SetActive( true );
							yield return bonusDialog.Open( ret.GainLoginBonus );
							bonusDialog.gameObject.SetActive( false );
						}
						// ログイン成功！
						this.loginSuccess = true;
					}
				}
			}
		}

		private void OnTouched()
		{
			// Further touches while touched is set are ignored, so the enter sound plays once per
			// wait.
			if( this.touched ) return;
			SoundManager.Instance.PlaySE( "enter" );
			this.touched = true;
		}

		/// <summary>
		/// This is the same pending-receipt step as in the shop, except that no result cancels the
		/// scene; anything other than Success or Verification leaves FinishedPurchasing uncalled.
		/// </summary>
		private IEnumerable<IAction> ProcessingPurchasing()
		{
			var symbol = PurchaseManager.instance.PurchasingSymbol;
			var prop = PropertyManager.Instance.ShopItemPropertySheet.Records[symbol];

			// 購入情報を受け取った
			var sign = PurchaseManager.instance.PurchasingSignature;
			var OrgJson = PurchaseManager.instance.PurchasingOrgJson;
			var command = NetworkCommandHelper.ExecuteCommand(
				() => new BuyItemCommand( prop, OrgJson, sign ),
				false );
			yield return command;

			if( command.Result.ResultCode == NetworkResult.Success )
			{
				PurchaseManager.instance.FinishedPurchasing();
				yield return MessageDialog.Open( "dialogue_shop_update" );
			}
			else if( command.Result.ResultCode == NetworkResult.Verification )
			{
				PurchaseManager.instance.FinishedPurchasing();
			}

			if( symbol == "banner_off" )
				UserDataManager.Instance.BasicInfo.BannerView = UserDataManager.Instance.BasicInfo.BannerView;
			yield return Nop.Instance;
		}
	}
}
