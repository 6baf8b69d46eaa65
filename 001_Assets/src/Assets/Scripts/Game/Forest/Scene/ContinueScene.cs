/*
 * Shows the lose window with continue and retire choices and loops until the player retires, pays
 * magic jems to continue, or the app must restart; the outcome is exposed through Result. Main
 * first loads the window, an on-live UI handed to VeldaNixManager and a jem confirmation dialog,
 * hides the game HUD and shows the common HUD. Too few jems lead through a shop prompt into
 * ShopScene. Enough jems lead through confirmation to a ContinueCommand sent to the server. On
 * leaving, the HUD changes and the VeldaNixManager assignment are undone.
 */
using System.Collections;
using System.Collections.Generic;
using Priratix;
using UnityEngine;

namespace Forest
{
    /// <summary>
    /// コンティニュー選択シーン.
    /// </summary>
    public class ContinueScene : SceneBase
    {
        /// <summary>
        /// Keeps the enum's default value if the loop ends through cancellation rather than through
        /// a choice.
        /// </summary>
        ContinueResult result;
        /// <summary>
        /// Passed to the window as IsDroppedUnit before it is first shown.
        /// </summary>
        bool isUnitJoin;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public ContinueScene(bool unitJoin)
        {
            this.isUnitJoin = unitJoin;
        }

        /// <summary>
        /// シーン名.
        /// </summary>
        public override string Name { get { return "Continue"; } }

        /// <summary>
        ///  結果.
        /// </summary>
        public ContinueResult Result { get { return this.result; } }

        /// <summary>
        /// 本処理.
        /// </summary>
        protected override IEnumerable<IAction> Main()
        {
            // アセットのロード
            var load = this.LoadAsset<GameObject>("ui/game", "menu_lose_window");
            yield return load;

            var obj = InstantiateGameObject(load.Result, GlobalView.Instance.UIRoot, "continue_window");
            var continueWindow = obj.GetComponent<ContinueMenu>();
            // Moved to the last sibling so it draws above the other UI under the root.
            continueWindow.transform.SetAsLastSibling();

            // アセットのロード ここから
            var uiOnLive = this.LoadAsset<GameObject>("ui/veldanix", "nico_onlive");
            yield return uiOnLive;

            GameObject OnLiveUI = InstantiateGameObject(uiOnLive.Result, GlobalView.Instance.UIRoot, "nico_onlive");
            // Created hidden and handed to VeldaNixManager; Main sets that reference back to null
            // after the fade-out.
            OnLiveUI.SetActive(false);
            VeldaNixManager.instance.NicoOnLive = OnLiveUI;
            // アセットのロード ここまで

            // ドロップユニットが含まれているかどうか
            continueWindow.IsDroppedUnit = this.isUnitJoin;

            // 確認ウィンドウの読み込み
            var confirmLoad = this.LoadAsset<GameObject>("ui/menu", "jemUseConfirm");
            yield return confirmLoad;
            obj = InstantiateGameObject(confirmLoad.Result, GlobalView.Instance.UIRoot, "jemUseConfirm");
            var jemUseConfirm = obj.GetComponent<JemUseConfirm>();

            // マジックジェムを目立たせるため少し上に
            var window = jemUseConfirm.transform.FindChild("window");
            var pos = window.transform.localPosition;
            pos.y += 100;
            window.transform.localPosition = pos;

            // ゲーム画面を消す
            GameView.Instance.GameHUD.gameObject.SetActive(false);

            // walletを表示
            // walletはglobal_hud直下ではないので、親から消えるものには注意
            GlobalView.Instance.UIRoot.transform.FindChild("common_hud").gameObject.SetActive(true);

            //スロバーを消す.
            yield return Throbber.Instance.Close();

            //フェードイン.
            yield return Fade.In(0.3f);

            // continueができる限りループ
            while (!CoroutineProcessor.Current.IsCanceled)
            {
                //戻るボタンが見えないように
                BackButton.Instance.gameObject.SetActive(false);

                // Waits for the player's choice; any result other than Retire or Continue falls
                // through to Reset and shows the window again.
                yield return continueWindow;

                if (continueWindow.Result == ContinueMenu.MenuResult.Retire)
                {
                    this.result = ContinueResult.Retire;
                    break;
                }
                else if (continueWindow.Result == ContinueMenu.MenuResult.Continue)
                {
                    var continueCost = PropertyManager.Instance.JemCostPropertySheet.Records["continue"];

                    // Example: with 3 jems and a continue cost of 5 the shop prompt opens; with 5
                    // or more the confirmation opens.
                    if (UserDataManager.Instance.BasicInfo.NumberOfMagicJems < continueCost.jemCost)
                    {
                        var opt_shop = MessageDialog.Open("shop_jump");
                        // Waits one frame before looking up the dialog's window child and moving
                        // it.
                        yield return null;
                        var win = opt_shop.transform.FindChild("window");
                        // The original position is saved and restored once the dialog closes.
                        var prePos = win.transform.localPosition;
                        pos = win.transform.localPosition;
                        pos.y = 24;
                        win.transform.localPosition = pos;
                        yield return opt_shop;
                        win.transform.localPosition = prePos;

                        // Result 0 goes to the shop; any other choice returns to the continue
                        // window without visiting it.
                        if (opt_shop.Result == 0)
                        {
                            continueWindow.gameObject.SetActive(false);
                            // Reopens the shop until it reports Back or AppExit; after Back the
                            // continue window returns and the player chooses again.
                            while (true)
                            {
                                // お店屋さんへ行く
                                var shop = new ShopScene(ShopScene.Mode.Continue);
                                yield return shop;
                                if (shop.Result == ShopScene.MenuResult.Back)
                                {
                                    break;
                                }
                                else if (shop.Result == ShopScene.MenuResult.AppExit)
                                {
                                    this.result = ContinueResult.AppRestart;
                                    break;
                                }
                            }
                            // The inner break only leaves the shop loop, so AppExit needs this
                            // second break to leave the continue loop too.
                            if (this.result == ContinueResult.AppRestart)
                            {
                                break;
                            }
                            continueWindow.gameObject.SetActive(true);
                        }
                    }

                    else
                    {
                        // 確認を表示する.
                        jemUseConfirm.Open("continue_confirm", continueCost.jemCost.ToString());
                        yield return jemUseConfirm;
                        // Declining leaves result unchanged, and the window is shown again after
                        // Reset.
                        if (jemUseConfirm.Result == JemUseConfirm.State.Ok)
                        {
                            // コンティニューコマンドの送受信.
                            var continueCommand = NetworkCommandHelper.ExecuteCommand(
                                () => new ContinueCommand()
                            );
                            yield return continueCommand;
                            // Only success continues; restart codes end the scene with AppRestart,
                            // and any other failure returns to the window for another try.
                            if (continueCommand.Result.ResultCode == NetworkResult.Success)
                            {
                                this.result = ContinueResult.Continue;
                                break;
                            }
                            else if (continueCommand.Result.ResultCode.MeansThatAppShouldRestart())
                            {
                                this.result = ContinueResult.AppRestart;
                                break;
                            }
                        }
                    }
                }
                continueWindow.Reset();
            }

            // ファードアウト.
            yield return Fade.Out(Color.black, 0.3f);

            // Undoes the assignment made during loading so the manager no longer holds the on-live
            // object.
            VeldaNixManager.instance.NicoOnLive = null;

            //スロバーを消す.
            yield return Throbber.Instance.Close();

            // ゲーム画面
            GameView.Instance.GameHUD.gameObject.SetActive(true);

            // ゲーム中はwalletを邪魔だから消す
            // walletはglobal_hud直下ではないので、親から消えるものには注意
            GlobalView.Instance.UIRoot.transform.FindChild("common_hud").gameObject.SetActive(false);
        }
    }
}
