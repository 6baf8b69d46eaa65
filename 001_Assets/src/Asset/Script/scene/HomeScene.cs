/*
 * Shows the home menu and waits for a choice. Main loads the menu and the nico_onlive and
 * nico_button objects, then claims any login bonus from the server. It wires each button through
 * SetButtonEvent so that a click stores its MenuResult via OnClicked, and SetupButtonState unlocks
 * buttons by progress. Choosing VeldaNix publishes and keeps waiting; any other choice ends the
 * scene with Result left for the caller. A server error that demands a restart sets
 * AppRestartRequestFlag and leaves early.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Priratix;

namespace Forest
{
	public class HomeScene : SceneBase
	{
		public enum MenuResult
		{
			None,
			Quest,
			Gacha,
			Shop,
			UnitInformation,
			Option,
			Credit,
			VeldaNix,
			Dummy,
		}
		const string enter = "enter";
		Button mainButton;
		Button gachaButton;
		Button shopButton;
		Button unitsButton;
		Button optionButton;
		Button creaditButton;
		Button veldanixButton;

		/// <summary>
		/// シーンの名前を取得します.
		/// </summary>
		public override string Name
		{
			get { return "Home"; }
		}
		public MenuResult Result { get; private set; }

		/// <summary>
		/// リスタート要求フラグが立っているかどうかを判定するためのプロパティ.
		/// <p>rankingscene→(画面遷移)→homeの流れでサーバへの通信にエラーが発生し、RestoreDialogを抜けた際にRestartするかしないかを判定するいフラグ.</p>
		/// <p>rankingScene.csがよく分かっていないので、場当たり的な対応です.</p>
		/// </summary>
		public bool AppRestartRequestFlag { get; private set; }

		/// <summary>
		/// シーンのメイン処理を行います.
		/// </summary>
		/// <returns>メイン処理。</returns>
		protected override IEnumerable<IAction> Main()
		{
			LoginBonusDialog bonusDialog = null;
			// True when the last login falls on a different day, which forces the login bonus
			// request even with nothing posted.
			bool dateChanged = (ClientTime.Now.CountDaySpan(UserDataManager.Instance.BasicInfo.LastLoginTime) != 0);
			// Reset because the main loop waits until Result is no longer None.
			Result = MenuResult.None;

			// メニュー UI
			var uiLoading = LoadAsset<GameObject>("ui/menu", "menu_home");
			yield return uiLoading;
			var seProperty = PropertyManager.Instance.SEPropertySheet.Records[enter];
			yield return seProperty.LoadAssetWithAppend(this);
			var homeUI = InstantiateGameObject(uiLoading.Result, GlobalView.Instance.UIRoot, "HomeUI");
			BackButton.Instance.gameObject.SetActive(false);

			// クレアニコニコ生放送
			var uiOnLive = LoadAsset<GameObject>("ui/veldanix", "nico_onlive");
			yield return uiOnLive;
			var OnLiveUI = InstantiateGameObject(uiOnLive.Result, GlobalView.Instance.UIRoot, "nico_onlive");
			OnLiveUI.SetActive(false);
			VeldaNixManager.instance.NicoOnLive = OnLiveUI;

			// ニコニコ連携ボタンを表示
			var uiVeldanixButton = LoadAsset<GameObject>("ui/veldanix", "nico_button");
			yield return uiVeldanixButton;
			var VeldanixButtonUI = InstantiateGameObject(uiVeldanixButton.Result, GlobalView.Instance.UIRoot, "nico_button");
			// The button stays instantiated when hidden, since SetButtonEvent still looks it up
			// under the UI root by the name given here.
			if (!VeldaNix.SharedInstance.IsEnabled)
			{
				VeldanixButtonUI.gameObject.SetActive(false);
			}

			// ログインボーナス
			int gainItem = 0;
			if(UserDataManager.Instance.BasicInfo.PostedLoginBonus != 0 || dateChanged)
			{
				// 日またぎ対策

				var getItemCommand = NetworkCommandHelper.ExecuteCommand(
					() => new GetItemCommand(),
					true,
					NetworkResult.PostIsEmpty
					);

				yield return getItemCommand;

				// On other failures the menu goes on with no bonus. On success the bonus dialog is
				// found as the LoginBonus child of the UI root.
				if(getItemCommand.Result.ResultCode == NetworkResult.Success)
				{
					gainItem = getItemCommand.Result.GainLoginBonus;
					bonusDialog = GlobalView.Instance.UIRoot.transform.FindChild("LoginBonus").GetComponent<LoginBonusDialog>();
				}
				else if(getItemCommand.Result.ResultCode.MeansThatAppShouldRestart())
				{
					AppRestartRequestFlag = true;
					// Leaves before any button is wired or faded in, so the caller must check
					// AppRestartRequestFlag.
					yield break;
				}
			}

			mainButton = SetButtonEvent(homeUI, "button_stage_select", MenuResult.Quest);
			gachaButton = SetButtonEvent(homeUI, "button_gacha", MenuResult.Gacha);
			shopButton = SetButtonEvent(homeUI, "button_shop", MenuResult.Shop);
			unitsButton = SetButtonEvent(homeUI, "button_unit_information", MenuResult.UnitInformation);
			optionButton = SetButtonEvent(homeUI, "under/button_option", MenuResult.Option);
			creaditButton = SetButtonEvent(homeUI, "under/button_credit", MenuResult.Credit);
			veldanixButton = SetButtonEvent(GlobalView.Instance.UIRoot, "nico_button", MenuResult.VeldaNix);

			SetupButtonState();
			yield return Fade.In(0.3f);
			// The dialog opens only when the server reported a positive bonus and the dialog
			// object was found.
			if(gainItem > 0 && bonusDialog != null)
			{
				bonusDialog.gameObject.SetActive(true);
				yield return bonusDialog.Open(gainItem);
				bonusDialog.gameObject.SetActive(false);
			}

			// メインループ

			while(!CoroutineProcessor.Current.IsCanceled)
			{
				yield return new Until(() => Result != MenuResult.None);
				if (Result == MenuResult.VeldaNix)
				{
					// Publishing does not end the scene: Result returns to None and the loop waits
					// for another click.
					yield return new CoroutineProcessor(VeldaNixManager.instance.Publish());
					Result = MenuResult.None;
				}
				else
				{
					break;
				}
			}

			// 終了処理

			yield return Fade.Out(Color.black, 0.3f);

			VeldaNixManager.instance.NicoOnLive = null;
		}

		/// <summary>
		/// Finds the button at the given path under parent and wraps the MenuResult in a
		/// ButtonCallback. A click on that button raises OnClicked with the wrapped value.
		/// </summary>
		Button SetButtonEvent(GameObject parent, string name, MenuResult callbackResult)
		{
			var button = parent.transform.FindChild(name).GetComponent<Button>();
			var callback = new ButtonCallback<MenuResult>();
			callback.Parameter = callbackResult;
			callback.OnClicked += OnClicked;
			button.onClick.AddListener(callback.Callback);
			return button;
		}

		void OnClicked(MenuResult result)
		{
			// None is ignored so it never satisfies the main loop's wait.
			if(result == MenuResult.None)
			{
				return;
			}

			Result = result;
			SoundManager.Instance.PlaySE(enter);
		}

		/// <summary>
		/// Gacha becomes clickable once level_1_1 on Normal has at least one clear, and shop and
		/// unit information once the free gacha is done. The other buttons are always clickable.
		/// </summary>
		void SetupButtonState()
		{
			// ガチャ

			bool gacha = false;

			if (UserDataManager.Instance.StageClearInfos.ContainsKey("level_1_1"))
			{
				var levelProp = UserDataManager.Instance.StageClearInfos["level_1_1"].GetLevelClearInfo(Difficulty.Normal);
				gacha = (0 < levelProp.ClearCount);
			}

			// ショップ＆図鑑

			bool shop = UserDataManager.Instance.BasicInfo.FreeGachaIsDone;

			mainButton.interactable = true;
			gachaButton.interactable = gacha;
			shopButton.interactable = shop;
			unitsButton.interactable = shop;
			optionButton.interactable = true;
			creaditButton.interactable = true;
			veldanixButton.interactable = true;
		}

		/// <summary>
		/// Toggles the enabled flag of all seven buttons, separately from the interactable flags
		/// set by SetupButtonState.
		/// </summary>
		void SetButtonState(bool state)
		{
			mainButton.enabled = state;
			gachaButton.enabled = state;
			shopButton.enabled = state;
			unitsButton.enabled = state;
			optionButton.enabled = state;
			creaditButton.enabled=state;
			veldanixButton.enabled =state;
		}
	}
}
