/*
 * Runs the gacha menu as a loop that waits for a draw request or the back button. Each request is
 * checked against the jem balance and the remaining draws, confirmed, sent to the server, and the
 * gained units are shown. remainingCountDict is filled in the constructor and refreshed after each
 * successful draw, and it caps how many draws each gacha symbol may still give. A free tutorial
 * draw skips the jem check and confirmation once; after the tutorial steps, later passes charge
 * normally. Result tells the caller whether to go back or restart the app.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Priratix;

namespace Forest
{
	public class GachaScene : SceneBase
	{
		public enum MenuResult
		{
			None,
			Back,
			AppRestart,
		}

		/// <summary>
		/// Maps each gacha symbol to the number of draws still possible, as computed by
		/// CountRemainingUnits.
		/// </summary>
		Dictionary<string, int> remainingCountDict = new Dictionary<string, int>();

		public GachaScene()
		{
			foreach (var gachaProp in PropertyManager.Instance.GachaPropertySheet.Records)
			{
				// Dictionary.Add throws if two gacha records share a symbol.
				remainingCountDict.Add(gachaProp.symbol, CountRemainingUnits(gachaProp.symbol));
			}
		}

		public MenuResult Result { get; private set; }

		public override string Name
		{
			get { return "Gacha"; }
		}

		protected override IEnumerable<IAction> Main()
		{
			var records = PropertyManager.Instance.SEPropertySheet.Records;
			var enterProperty = records["enter"];

			yield return LoadAssetBundlesWithInfiniteRetry(
				"ui/gacha"
				);

			// クレアニコニコ生放送
			var uiOnLive = LoadAsset<GameObject>("ui/veldanix", "nico_onlive");
			yield return uiOnLive;
			var OnLiveUI = InstantiateGameObject(uiOnLive.Result, GlobalView.Instance.UIRoot, "nico_onlive");
			OnLiveUI.SetActive(false);
			VeldaNixManager.instance.NicoOnLive = OnLiveUI;

			#region JemUseConfirm 準備

			var confirmLoad = LoadAsset<GameObject>("ui/menu", "jemUseConfirm");
			yield return confirmLoad;
			var obj = InstantiateGameObject(confirmLoad.Result, GlobalView.Instance.UIRoot, "jemUseConfirm");
			var jemUseConfirm = obj.GetComponent<JemUseConfirm>();
			yield return jemUseConfirm.Setup();

			#endregion

			#region MenuUI 準備

			var uiLoad = LoadAsset<GameObject>("ui/gacha", "menu_gacha");
			yield return uiLoad;
			obj = InstantiateGameObject(uiLoad.Result, GlobalView.Instance.UIRoot);
			var gachaMenu = obj.GetComponent<GachaMenu>();

			#endregion

			yield return enterProperty.LoadAssetWithAppend(Scene.Current);

			#region 戻るボタン準備

			bool back = false;
			System.Action backAction = () => { back = true; };
			BackButton.Instance.OnClicked += backAction;
			BackButton.Instance.gameObject.SetActive(true);

			#endregion

			#region チュートリアル

			bool isFreeGacha = false;
			// A free draw applies only while the free gacha is not yet done and stage 1-1 on
			// Normal has been cleared at least once.
			if (!UserDataManager.Instance.BasicInfo.FreeGachaIsDone && 0 < ScenarioEvent.GetLevelClearCount(1, 1, Difficulty.Normal))
			{
				isFreeGacha = true;
			}
			gachaMenu.UpdateButtons(remainingCountDict, isFreeGacha);

			yield return Fade.In(0.3f);

			if (isFreeGacha)
			{
				// ステージ1をクリアしてガチャを開いた
				yield return new CoroutineProcessor(ScenarioEvent.Tutorial_GuidanceGacha2());
				// Clears any back press made during the tutorial so the loop below does not exit
				// at once.
				back = false;
			}

			#endregion

			while (!CoroutineProcessor.Current.IsCanceled)
			{
				Result = MenuResult.None;
				gachaMenu.UpdateButtons(remainingCountDict, isFreeGacha);
				// Resumes when the menu finishes with a choice or the back flag is set, whichever
				// comes first.
				yield return new Or(
					gachaMenu,
					new Until(() => back)
					);

				// 「Back」
				if (back)
				{
					Result = MenuResult.Back;
					gachaMenu.IsFinished = true;
					break;
				}

				// 所持数のチェック
				if ((UserDataManager.Instance.BasicInfo.NumberOfMagicJems < gachaMenu.Result.Item2.jemCost) && !isFreeGacha)
				{
					var dialog = MessageDialog.Open("shop_jump");
					yield return dialog;

					if (dialog.Result == 0)
					{
						// The back handler is detached while the shop runs so back presses there
						// do not end the gacha scene, and it is reattached on return.
						BackButton.Instance.OnClicked -= backAction;
						yield return Fade.Out(Color.black, 0.3f);
						gachaMenu.gameObject.SetActive(false);
						var shop = new ShopScene(ShopScene.Mode.Default);
						yield return shop;

						if (shop.Result == ShopScene.MenuResult.AppExit)
						{
							Result = MenuResult.AppRestart;
							yield break;
						}

						gachaMenu.gameObject.SetActive(true);
						BackButton.Instance.OnClicked += backAction;
						yield return Fade.In(0.3f);
					}
				}
				else
				{
					int count = gachaMenu.Result.Item2.count;
					// Refuses a draw count larger than the remaining total: with 15 left, a count
					// of 20 throws.
					if (count > remainingCountDict[gachaMenu.Result.Item2.symbol])
					{
						throw new System.InvalidOperationException(count + " 回もガチャを回せません... (あと " + remainingCountDict[gachaMenu.Result.Item2.symbol] + " 回)");
					}

					// 確認ダイアログの表示
					if (!isFreeGacha)
					{
						jemUseConfirm.Open(
							"gacha_confirm",
							gachaMenu.Result.Item2.jemCost.ToString(),
							gachaMenu.Result.Item2.count.ToString()
							);
						yield return jemUseConfirm;

						if (jemUseConfirm.Result == JemUseConfirm.State.Cancel)
						{
							gachaMenu.Reset();
							// Cancelling the confirmation resets the menu and waits for the next
							// choice without sending anything.
							continue;
						}
					}

					var gachaCommand = NetworkCommandHelper.ExecuteCommand(
						() => new GachaCommand(gachaMenu.Result.Item2),
						true
						);
					yield return gachaCommand;

					if (gachaCommand.Result.ResultCode == NetworkResult.Success)
					{
						var gachaResult = gachaCommand.Result.UnitSymbols.Select(u => UserDataManager.Instance.Units[u]);
						yield return new CoroutineProcessor(GainUnits(gachaMenu, gachaResult));

						foreach (var gachaProp in PropertyManager.Instance.GachaPropertySheet.Records)
						{
							// Ownership has changed, so every gacha's remaining count is
							// recomputed before the buttons are refreshed at the top of the loop.
							remainingCountDict[gachaProp.symbol] = CountRemainingUnits(gachaProp.symbol);
						}
					}
					else
					{
						if (gachaCommand.Result.ResultCode.MeansThatAppShouldRestart())
						{
							Result = MenuResult.AppRestart;
							break;
						}
						else
						{
							// Failures that do not call for a restart return to the menu with
							// nothing gained.
							gachaMenu.Reset();
							continue;
						}
					}
				}


				// チュートリアル(ガチャ)
				if (isFreeGacha)
				{
					yield return new CoroutineProcessor(ScenarioEvent.Tutorial_GuidanceGacha3());
					yield return new CoroutineProcessor(ScenarioEvent.Tutorial_ReleaseShop());
					yield return new CoroutineProcessor(ScenarioEvent.Tutorial_ReleaseEncyciopedia());
					yield return new CoroutineProcessor(ScenarioEvent.Tutorial_GuidanceGacha4());
					// Cleared after the tutorial so later draws go through the jem check and
					// confirmation.
					isFreeGacha = false;
				}

				gachaMenu.Reset();
			}

			// 終了処理

			BackButton.Instance.OnClicked -= backAction;

			yield return Fade.Out(Color.black, 0.3f);

			VeldaNixManager.instance.NicoOnLive = null;
		}

		/// <summary>
		/// Hides the menu, then shows the drawn units with Awakeness stepped back for repeats. The
		/// first pass leaves dic holding, per symbol, the number of extra occurrences. The second
		/// pass subtracts that count from each occurrence in order, then decrements it. A unit
		/// drawn three times with a final Awakeness of 4 is shown as 2, 3, then 4.
		/// </summary>
		IEnumerable<IAction> GainUnits(GachaMenu gachaMenu, IEnumerable<UnitInfo> gachaResult)
		{
			gachaMenu.gameObject.SetActive(false);

			gachaMenu.ResetButtonMaskColor();

			var dic = new Dictionary<string, int>();

			var dispUnitInfos = new List<UnitInfo>();

			foreach (var unitInfo in gachaResult)
			{
				if (!dic.ContainsKey(unitInfo.Symbol))
				{
					dic.Add(unitInfo.Symbol, 0);
				}
				else
				{
					dic[unitInfo.Symbol]++;
				}
			}

			foreach (var unitInfo in gachaResult)
			{
				var dispInfo = new UnitInfo(unitInfo);
				dispInfo.Awakeness -= dic[unitInfo.Symbol];
				dic[unitInfo.Symbol]--;
				dispUnitInfos.Add(dispInfo);
			}

			yield return Fade.Out(Color.black, 0.3f);
			yield return new UnitGainScene(dispUnitInfos, false);

			gachaMenu.gameObject.SetActive(true);
			yield return new And(
				Fade.In(0.3f)
				);
		}

		/// <summary>
		/// Counts the draws a gacha can still yield. It looks at every unit whose rarity has
		/// positive weight in this gacha: an unowned unit adds 6 and an owned one adds 5 minus its
		/// Awakeness. With three such units, one owned at Awakeness 2, the total is 6 + 6 + 3 = 15.
		/// </summary>
		int CountRemainingUnits(string gachaSymbol)
		{
			var gachaProp = PropertyManager.Instance.GachaPropertySheet.Records[gachaSymbol];
			var units = UserDataManager.Instance.Units;
			int count = 0;

			// すべてのユニットを取り出す
			foreach (var unitProperty in PropertyManager.Instance.UnitPropertySheet.Records)
			{
				// このガチャで出ないレアリティなら次
				if (gachaProp.weights[unitProperty.rarity] <= 0)
				{
					continue;
				}

				UnitInfo info;

				// すでに所有しているなら、完成度の分減らす
				if (units.TryGetValue(unitProperty.symbol, out info))
				{
					count += 5 - info.Awakeness;
				}
				else
				{
					count += 6;
				}
			}

			return count;
		}
	}
}
