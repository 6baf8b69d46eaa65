/*
 * Shows the staff-roll UI until the back button is pressed, then returns. It loads the staff menu
 * and a hidden nico_onlive object, which it registers with VeldaNixManager. It hides CommonHUD and
 * shows BackButton, remembering the previous visibility of both, and puts everything back and
 * unregisters after the fade-out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Priratix;

namespace Forest
{
	/// <summary>
	/// Credit scene.
	/// </summary>
	public class CreditScene : SceneBase
	{
		/// <summary>
		/// シーンの名前を取得します.
		/// </summary>
		public override string Name
		{
			get { return "Credit"; }
		}

		/// <summary>
		/// シーンのメイン処理を行います.
		/// </summary>
		/// <returns>メイン処理。</returns>
		protected override IEnumerable<IAction> Main()
		{
			// スタッフロール

			var loadStaff = LoadAsset<GameObject>("ui/menu", "menu_staff");
			yield return loadStaff;
			var staffUI = InstantiateGameObject(loadStaff.Result, GlobalView.Instance.UIRoot);

			// クレアニコニコ生放送
			var uiOnLive = LoadAsset<GameObject>("ui/veldanix", "nico_onlive");
			yield return uiOnLive;
			var OnLiveUI = InstantiateGameObject(uiOnLive.Result, GlobalView.Instance.UIRoot, "nico_onlive");
			OnLiveUI.SetActive(false);
			VeldaNixManager.instance.NicoOnLive = OnLiveUI;

			// 背景の切り替え

			bool prevState = CommonHUD.Instance.gameObject.activeSelf;
			CommonHUD.Instance.gameObject.SetActive(false);


			// 戻るボタン

			bool prevButtonState = BackButton.Instance.gameObject.activeSelf;
			BackButton.Instance.gameObject.SetActive(true);

			bool isTouched = false;
			System.Action backAction = () => { isTouched = true; };
			BackButton.Instance.OnClicked += backAction;

			yield return Fade.In(0.3f);
			// The click handler only flips this captured flag, and the scene waits on it between
			// the two 0.3-second fades.
			yield return new Until(() => isTouched);
			yield return Fade.Out(Color.black, 0.3f);

			// 終了処理

			VeldaNixManager.instance.NicoOnLive = null;
			CommonHUD.Instance.gameObject.SetActive(prevState);
			BackButton.Instance.gameObject.SetActive(prevButtonState);
			BackButton.Instance.OnClicked -= backAction;
		}
	}
}
