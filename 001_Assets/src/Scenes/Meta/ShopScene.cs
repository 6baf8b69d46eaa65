/*
 * Runs the shop menu and the in-app purchase flow. After loading the UI and the live-broadcast
 * overlay, it completes any purchase left pending from before. It then loops: wait for a menu
 * choice or the back button, check the server with a refresh command, and buy the chosen item
 * through PurchaseManager. When a purchase is confirmed, it sends the receipt to the server with
 * BuyItemCommand. SetPurchasingInfo records each purchase before it starts, and
 * IsExistPurchasingInfo and ProcessingPurchasing read that record on a later entry. Result tells
 * the caller whether the player backed out or the app must restart.
 */
using System.Collections.Generic;
using Priratix;
using UnityEngine;

namespace Forest
{
	/// ショップシーン
	public class ShopScene : SceneBase
	{
		/// <summary>
		/// Default fades in on entry and out on exit; Continue skips both fades and leaves the
		/// overlay reference in place.
		/// </summary>
		public enum Mode
		{
			Default,
			Continue,
		}
		public enum MenuResult
		{
			None,
			Back,
			AppExit,
		}
		private Mode mode;
		/// <summary>
		/// This stays None unless the back button or a restart-type server result ends the scene.
		/// </summary>
		public MenuResult Result { get; private set; }
		public ShopScene( Mode _mode ) { mode = _mode;  }
		public override string Name { get { return "Shop"; } }

		protected override IEnumerable<IAction> Main()
		{
			var se = PropertyManager.Instance.SEPropertySheet.Records;
			var enterProperty = se["enter"];

			// UIの読み込み指示
			IAction<GameObject> uiLoad = this.LoadAsset<GameObject>( "ui/menu", "menu_shop" );
			yield return uiLoad;

			// 生放送用UI //
			IAction<GameObject> uiOnLive = LoadAsset<GameObject>( "ui/veldanix", "nico_onlive" );
			yield return uiOnLive;
			GameObject OnLiveUI = InstantiateGameObject( uiOnLive.Result, GlobalView.Instance.UIRoot, "nico_onlive" );
			OnLiveUI.SetActive( false );
			VeldaNixManager.instance.NicoOnLive = OnLiveUI;

			// UIの生成
			GameObject obj = this.InstantiateGameObject( uiLoad.Result, GlobalView.Instance.UIRoot, "menu_shop" );
			ShopMenu shopMenu = obj.GetComponent<ShopMenu>();

			// 戻るボタン対応
			bool back = false;
			// The handler only sets a flag, which the loop reads; the handler is unsubscribed
			// after the loop ends.
			var backAction = new System.Action( () => { back = true; } );
			BackButton.Instance.OnClicked += backAction;

			// 戻るボタンを表示
			BackButton.Instance.gameObject.SetActive( true );

			// ＳＥの読み込み //
			yield return enterProperty.LoadAssetWithAppend( this );

			// ノーマルからきたらフェードイン
			if( this.mode == Mode.Default )
				yield return Fade.In( 0.3f );

			// 未書き込みの情報があれば処理を完了させる
			if( PurchaseManager.instance.IsExistPurchasingInfo() )
				yield return new CoroutineProcessor( this.ProcessingPurchasing() );

			while( !CoroutineProcessor.Current.IsCanceled )
			{
				// back is cleared and the menu reset on each round, so a press from a previous
				// round cannot end the next wait.
				back = false;
				shopMenu.Reset();
				yield return new Until( () => shopMenu.IsFinished || back );
				if( back )
				{
					// 戻る
					this.Result = MenuResult.Back;
					break;
				}
				// サーバに通信できるか試してみる
				var refresh = NetworkCommandHelper.ExecuteCommand( () => new RefreshCommand() );
				yield return refresh;

				if( refresh.Result.ResultCode.MeansThatAppShouldRestart() )
				{
					this.Result = MenuResult.AppExit;
					break;
				}
			
				// Any other failed refresh returns to waiting for a menu choice without attempting
				// the purchase.
				if( refresh.Result.ResultCode != NetworkResult.Success ) continue;
				// 購入しよう
				var symbol = shopMenu.Result.Item2;
				var prop = PropertyManager.Instance.ShopItemPropertySheet.Records[symbol];

				bool isExecBuyItemCommand = false;

				// リストアのタイミングがないのでここで
				bool isRestoreEnable = false;
				if( symbol == "banner_off" ) { isRestoreEnable = true; }

				// banner_off is treated as restorable: when it is already owned, it is restored
				// locally instead of being sent to the server.
				if( isRestoreEnable )
				{
					PurchaseManager.instance.SetPurchasingInfo( symbol );
					yield return PurchaseManager.instance.purchase( prop );
					if( PurchaseManager.instance.Result.state == PurchaseState.Purchased )
					{
						// 購入してるので新規扱い
						isExecBuyItemCommand = true;
					}
					else if( PurchaseManager.instance.Result.state == PurchaseState.AlreadyOwned )
					{
						// 購入済みなのでリストア
						isExecBuyItemCommand = false;
						yield return MessageDialog.Open( "dialogue_shop_restore" );

						// PlayerPrefsを直接触る
						// banner_offはここで購入情報の代わりにセットする
						UserDataManager.Instance.SetAlreadyOwnedPoff();
						// ウインドウの購入情報更新を促す
						UserDataManager.Instance.BasicInfo.BannerView = UserDataManager.Instance.BasicInfo.BannerView;
						// ボタンの情報を確実に更新する
						shopMenu.UpdateButtonState();
						// continue skips both the receipt step and the BannerView refresh at the
						// bottom of the loop.
						continue;
					}
					else
					{
						// キャンセルや失敗などイレギュラー
						isExecBuyItemCommand = false;
					}
				}
				else
				{
					// 通信失敗等がなかった場合
					PurchaseManager.instance.SetPurchasingInfo( symbol );
					yield return PurchaseManager.instance.purchase( prop );

					if( PurchaseManager.instance.Result.state == PurchaseState.Purchased )
					{
						// 購入したのでショップサーバーへの通信を行う
						isExecBuyItemCommand = true;
					}
					// タイミングが悪いと所有済みになってしまうので
					else if( PurchaseManager.instance.Result.state == PurchaseState.AlreadyOwned )
					{
						// 取り直しを行ってから購入済みかどうかを確認する
						yield return PurchaseManager.instance.RecoverRetrive();
						// For items other than banner_off, an AlreadyOwned result runs
						// RecoverRetrive and then RecoverConsume on the product ID. The state is
						// read again after the dialog to decide whether to send a receipt.
						yield return PurchaseManager.instance.RecoverConsume( prop.ProductID );
						yield return MessageDialog.Open( "dialogue_shop_update" );

						if( PurchaseManager.instance.Result.state == PurchaseState.Purchased )
						{
							// 購入してるので新規扱い
							isExecBuyItemCommand = true;
						}
						else
						{
							// 失敗したので購入処理を止める
							isExecBuyItemCommand = false;
						}
					}
					else
					{
						// キャンセルや失敗などイレギュラー
						isExecBuyItemCommand = false;
					}
				}

				// Without a receipt to send, FinishedReceipt is called, and the dialog shown
				// depends on whether the state is Canceled.
				if( isExecBuyItemCommand )
				{
					// 購入情報を受け取った
					var sign = PurchaseManager.instance.Result.signature;
					var OrgJson = PurchaseManager.instance.Result.originalJson;
					var command = NetworkCommandHelper.ExecuteCommand(
						() => new BuyItemCommand( prop, OrgJson, sign ),
						false );
					yield return command;

					// Only Success and Verification call FinishedPurchasing; other non-restart
					// failures return to the menu without calling it.
					if( command.Result.ResultCode == NetworkResult.Success )
					{
						PurchaseManager.instance.FinishedPurchasing();
						shopMenu.UpdateButtonState();
					}
					else
					{
						if( command.Result.ResultCode.MeansThatAppShouldRestart() )
						{
							this.Result = MenuResult.AppExit;
							break;
						}
						else if( command.Result.ResultCode == NetworkResult.Verification )
						{
							PurchaseManager.instance.FinishedPurchasing();
						}
					}
				}
				else
				{
					// 購入情報が異常だったので、キャンセルして終わる
					PurchaseManager.instance.FinishedReceipt();

					// リトライかキャンセルかで変える
					if( PurchaseManager.instance.Result.state == PurchaseState.Canceled )
					{
						yield return MessageDialog.Open( "dialogue_shop_cancel" );
					}
					else
					{
						yield return MessageDialog.Open( "dialogue_shop_error" );
					}
				}
				UserDataManager.Instance.BasicInfo.BannerView = UserDataManager.Instance.BasicInfo.BannerView;
			}

			// 戻るボタン対応解除
			BackButton.Instance.OnClicked -= backAction;
			// In Continue mode the scene ends without a fade and leaves VeldaNixManager's overlay
			// reference set.
			if( this.mode == Mode.Default )
			{
				// フェードアウト //
				yield return Fade.Out( UnityEngine.Color.black, 0.3f );
				VeldaNixManager.instance.NicoOnLive = null;
			}
		}

		/// <summary>
		/// Sends the receipt stored from an earlier unfinished purchase. A restart-type result sets
		/// AppExit and cancels the scene. For banner_off it also re-runs the BannerView setter.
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
			else if( command.Result.ResultCode.MeansThatAppShouldRestart() )
			{
				this.Result = MenuResult.AppExit;
				this.Cancel();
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
