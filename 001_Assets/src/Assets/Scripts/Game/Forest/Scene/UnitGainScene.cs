/*
 * Plays the sequence shown when one or more units are gained: the background music fades to
 * silence, a gacha reveal plays for each unit, the music fades back, and then a parameter screen
 * is shown for each unit. Main loads the sounds and UI, hides the back button and HUD, then runs
 * SetupModels, GainUnitProcess and ParameterViewProcess in that order. SetupModels fills
 * unitModels, which ParameterViewProcess later looks up by unit symbol. Main puts the fade
 * overlay's position, the back button and the HUD back as they were at the end.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Forest
{
	public class UnitGainScene : SceneBase
	{
		Priratix.CustomFade customFade;
		/// <summary>
		/// Starts as the caller's skip flag; GainUnitProcess overwrites it after each reveal with
		/// the controller's result.
		/// </summary>
		bool skipAnimation = false;

		List<UnitInfo> unitList = new List<UnitInfo>();
		/// <summary>
		/// Preview models keyed by unit symbol; units that share a symbol share one model.
		/// </summary>
		Dictionary<string,GameObject> unitModels = new Dictionary<string, GameObject>();

		public UnitGainScene(UnitInfo joinedUnit, bool skip = false)
		{
			unitList = new List<UnitInfo>() { joinedUnit };
			skipAnimation = skip;
		}

		public UnitGainScene(IEnumerable<UnitInfo> units, bool skip = false)
		{
			unitList = new List<UnitInfo>(units);
			skipAnimation = skip;
		}

		public override string Name { get { return "UnitGain"; } }

		protected override IEnumerable<Priratix.IAction> Main ()
		{
			// The fade overlay is pushed to z = -1000 for the whole scene and restored from this
			// backup at the end.
			var backup = Priratix.Fade.Instance.transform.localPosition;
			var position = backup;
			position.z = -1000f;
			Priratix.Fade.Instance.transform.localPosition = position;

			var bgm = Priratix.SoundManager.Instance.CurrentBGM;
			// Keeps the original music volume so it can be faded back up after the reveals.
			var volume = 0f;
			if(bgm != null)
			{
				volume = bgm.volume;
				yield return new Priratix.Interpolation<float> (bgm.volume, 0f*bgm.volume, 0.5f, Priratix.InterpolationAlgorithms.FloatLerp,
					delegate (float t) {
					bgm.volume = t;
				});
			}

			var uiOnLive = LoadAsset<GameObject>("ui/veldanix","nico_onlive");
			yield return uiOnLive;

			var OnLiveUI = InstantiateGameObject(uiOnLive.Result,GlobalView.Instance.UIRoot,"nico_onlive");
			OnLiveUI.SetActive(false);
			VeldaNixManager.instance.NicoOnLive = OnLiveUI;


			yield return PropertyManager.Instance.SEPropertySheet.Records["get"].LoadAssetWithAppend(this);

			yield return PropertyManager.Instance.SEPropertySheet.Records["GachaBox"].LoadAssetWithAppend(this);
			yield return PropertyManager.Instance.SEPropertySheet.Records["GachaHahen"].LoadAssetWithAppend(this);

			// Saved so the back button and HUD get back their earlier visibility, not simply shown
			// again.
			var backButtonState = BackButton.Instance.gameObject.activeSelf;
			var hudState = CommonHUD.Instance.gameObject.activeSelf;
			BackButton.Instance.gameObject.SetActive(false);
			CommonHUD.Instance.gameObject.SetActive(false);

			yield return new Priratix.CoroutineProcessor(SetupModels(unitList),null,true);
			
			yield return new Priratix.CoroutineProcessor(GainUnitProcess(),null,true);

			if(bgm != null)
			{
				yield return new Priratix.Interpolation<float> (bgm.volume, volume, 0.5f, Priratix.InterpolationAlgorithms.FloatLerp,
					delegate (float t) {
					bgm.volume = t;
				});
			}
						
			yield return new Priratix.CoroutineProcessor(ParameterViewProcess(),null,true);

			Priratix.Fade.Instance.transform.localPosition = backup;
			BackButton.Instance.gameObject.SetActive(backButtonState);
			CommonHUD.Instance.gameObject.SetActive(hudState);
		}


		IEnumerable<Priratix.IAction> SetupModels(IEnumerable<UnitInfo> unitInfos)
		{
			foreach(var info in unitInfos)
			{
				// A symbol already loaded is skipped, so a repeated unit does not load or add a
				// second model, and Dictionary.Add cannot throw on a duplicate key.
				if(unitModels.ContainsKey(info.Symbol))
					continue;

				var load = LoadAsset<GameObject>("units",info.Property.previewModel);
				yield return load;

				var model = InstantiateGameObject(load.Result);

				unitModels.Add(info.Symbol,model);

				// Every object in the model's hierarchy goes on the UI layer, and the model stays
				// hidden until ParameterViewProcess parents and shows it.
				var layerMask = LayerMask.NameToLayer("UI");
				foreach(var transform in model.transform.TraverseHierarchy(true))
				{
					transform.gameObject.layer = layerMask;
				}

				model.SetActive(false);
			}
		}

		IEnumerable<Priratix.IAction> GainUnitProcess()
		{
			var fadeLoad = LoadAsset<GameObject>("ui/menu","customFade");
			yield return fadeLoad;

			var fadeObj = InstantiateGameObject(fadeLoad.Result,GlobalView.Instance.GUICanvas.gameObject);
			customFade = fadeObj.GetComponent<Priratix.CustomFade>();
			customFade.BeginColor = Color.black;
			customFade.transform.SetAsLastSibling();

			Camera camera = GlobalView.Instance.GUICamera;
			// The GUI camera switches to perspective and the main light is re-aimed for the 3D
			// reveal; both are restored after the loop.
			camera.orthographic = false;
			
			Light light = GlobalView.Instance.MainLight;
			Quaternion light_rotation = light.transform.rotation;
			float light_intensity = light.intensity;
			light.transform.rotation = Quaternion.Euler(30,30,0);
			light.intensity = 0.9f;

			yield return null;
			yield return Priratix.Fade.In(0.01f);
			
			var gacha = LoadAsset<GameObject>("ui/menu","gacha");
			yield return gacha;

			var obj = InstantiateGameObject(gacha.Result,GlobalView.Instance.UIRoot);
			var controller = obj.GetComponent<GachaController>();
			controller.gameObject.SetActive(false);

			// The gacha controller loads all unit models once before the loop, and the loop
			// releases them after it.
			yield return controller.LoadUnitModels(unitList);
			bool skipJingle = false;

			foreach(var unitInfo in unitList)
			{
				obj.SetActive(true);
				customFade.BeginColor = Color.white;
				var fadeAction = customFade.In(0.3f);
				Priratix.Fade.In(0f);

				controller.Setup(unitInfo,skipAnimation,skipJingle);
				yield return fadeAction;
				yield return controller;

				// Once the controller reports true, every later unit is set up with both the
				// animation and the jingle skipped.
				skipAnimation = controller.Result;
				skipJingle = controller.Result;

				// The white fade-out hides the controller being disabled and the short pause
				// before the next unit.
				yield return customFade.Out(Color.white,0.3f);
				

				VeldaNixManager.instance.NicoOnLive = null;
				
				controller.gameObject.SetActive(false);
				
				yield return new Priratix.Timer(0.5f);
			}
			
			yield return Priratix.Fade.Out(Color.white,0.01f);
			controller.RemoveUnitModels();
			customFade.gameObject.SetActive(false);
			Object.Destroy(controller.gameObject);
			Object.Destroy(customFade.gameObject);

			camera.orthographic = true;
			
			light.transform.rotation = light_rotation;
			light.intensity = light_intensity;
		}

		IEnumerable<Priratix.IAction> ParameterViewProcess()
		{
			var gainMenuLoad = LoadAsset<GameObject> ("ui/menu","menu_get_unit");
			yield return gainMenuLoad;

			var viewerLoad = LoadAsset<GameObject>("ui/menu","unit_information");
			yield return viewerLoad;

			var obj = InstantiateGameObject(viewerLoad.Result,GlobalView.Instance.UIRoot,"unit_parameters");

			var viewer = obj.GetComponent<UnitParameterViewer>();

			viewer.transform.localPosition += new Vector3(0f,200f,0f);

			var menuObj = InstantiateGameObject (gainMenuLoad.Result, GlobalView.Instance.UIRoot, "menu_get_unit");
			var gainMenu = menuObj.GetComponent<UnitGainMenu>();

			// The gain menu and viewer are reused for every unit, and Reset clears the menu before
			// it is filled again.
			foreach (var unit in unitList) {
				gainMenu.Reset();
				gainMenu.Tweet.Unit = unit;
				viewer.SetUnit (unit, UnitParameterViewer.TextMode.GetUnit);
				
				var dispMode = UnitGainMenu.DisplayText.Default;
				// Rarity picks the text style: below 3 gives Default, 3 or 4 gives Silver, and 5
				// or more gives Gold. For example, rarity 4 passes only the first check and gives
				// Silver.
				if (3 <= unit.Property.rarity)
					dispMode = UnitGainMenu.DisplayText.Silver;
				if (5 <= unit.Property.rarity)
					dispMode = UnitGainMenu.DisplayText.Gold;
				
				gainMenu.SetSprite (dispMode, (0 < unit.Awakeness));
				
				var unitModel = unitModels[unit.Symbol];
				// The shared model is moved under the menu's unit root with a local transform
				// reset; after its turn it is detached and hidden again so the next unit can use
				// it.
				unitModel.transform.parent = gainMenu.UnitRoot.transform;
				unitModel.transform.localPosition = new Vector3();
				unitModel.transform.localRotation = new Quaternion();
				unitModel.transform.localScale = new Vector3 (1f, 1f, 1f);
				unitModel.SetActive (true);
			
				yield return Priratix.Fade.In(0.5f);
				gainMenu.PlayAnimations ();

				// Waits here until the menu action finishes before fading out.
				yield return gainMenu;

				yield return Priratix.Fade.Out (Color.black, 0.5f);

				unitModel.transform.parent = null;
				unitModel.SetActive (false);
			}

			// The scene does not end until the "get" sound effect has stopped playing.
			yield return new Priratix.Until( () => !Priratix.SoundManager.Instance.IsPlaying("get") );
		}
	}
}
