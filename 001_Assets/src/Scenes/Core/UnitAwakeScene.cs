/*
 * Shows the awakening presentation for one unit, with its parameter panel, the awakening menu and
 * the unit's preview model, framed by fades. The shared Fade object is pushed forward in z for the
 * duration. Its original local position is restored after the final fade-out, so later scenes see
 * Fade where it was.
 */
using System.Collections.Generic;
using Priratix;

namespace Forest
{
	public class UnitAwakeScene : SceneBase
	{
		private UnitInfo targetUnit;
		public UnitAwakeScene( UnitInfo targetUnit )
		{
			this.targetUnit = targetUnit;
		}
		public override string Name { get { return "UnitAwake"; } }

		protected override IEnumerable<IAction> Main()
		{
			// A null unit skips everything, including the change to the fade position.
			if( targetUnit == null ) yield break;

			UnityEngine.Vector3 backup = Fade.Instance.transform.localPosition;
			{
				UnityEngine.Vector3 position = backup;
				position.z = -1000;
				Fade.Instance.transform.localPosition = position;
			}
			//フェードの色を上書き
			Fade.Instance.BeginColor = UnityEngine.Color.white;
			// A zero-length white fade-out covers the screen at once while the assets load behind
			// it.
			yield return Fade.Out(UnityEngine.Color.white, 0);
			yield return null;

			BackButton.Instance.gameObject.SetActive( false );

			//開幕専用演出のメニューを読み込む
			IAction<UnityEngine.GameObject> menuLoad = LoadAsset<UnityEngine.GameObject>( "ui/menu", "menu_awakening" );
			yield return menuLoad;

			//パラメータ表示の読み込み
			IAction<UnityEngine.GameObject> viewerLoad = LoadAsset<UnityEngine.GameObject>( "ui/menu", "unit_information" );
			yield return viewerLoad;

			{//パラメータを表示する
				UnityEngine.GameObject viewerObj = InstantiateGameObject( viewerLoad.Result, GlobalView.Instance.UIRoot, "unit_parameters" );
				UnitParameterViewer viewerScr = viewerObj.GetComponent<UnitParameterViewer>();
				viewerScr.SetUnit( targetUnit, UnitParameterViewer.TextMode.Powerup );
				viewerScr.transform.localPosition += new UnityEngine.Vector3( 0, 200, 0 );
			}
			UnityEngine.GameObject menuObj = InstantiateGameObject( menuLoad.Result, GlobalView.Instance.UIRoot );
			UnitAwakeMenu menu = menuObj.GetComponent<UnitAwakeMenu>();
			menu.Reset();
			menu.Tweet.Unit = targetUnit;

			IAction<UnityEngine.GameObject> loadModel = LoadAsset<UnityEngine.GameObject>( "units", targetUnit.Property.previewModel );
			yield return loadModel;
			UnityEngine.GameObject unitModel = InstantiateGameObject( loadModel.Result, menu.UnitRoot );
			// Every transform returned by TraverseHierarchy(true) is moved to the UI layer, so the
			// model shares a layer with the menu it is parented to.
			int UIlayer = UnityEngine.LayerMask.NameToLayer( "UI" );
			// ユニットモデルをUIレイヤーに置く
			foreach( var it in unitModel.transform.TraverseHierarchy( true ) )
			{
				it.gameObject.layer = UIlayer;
			}

			yield return Fade.In( 0.5f );

			// アニメーションを開始
			menu.PlayAnimations();

			// This waits until the menu action reports that it has finished.
			yield return menu;

			yield return Fade.Out( UnityEngine.Color.black, 0.5f );
			Fade.Instance.transform.localPosition = backup;
		}
	}

}
