/*
 * Shows the unit list: a class filter, a scrolling list of units, and a parameter panel for the
 * focused unit, along with a collection-completion percentage. Main loads the UI and sounds, opens
 * the list on the "sword" class focused on the first unit the user owns, and then waits for the
 * back button. List focus changes go to UpdateUnitParameterView. Filter changes go to
 * ChangeFilter, which starts ChangeFilterProcess and stores it in changeList. Main's exit
 * condition polls changeList, so leaving waits for any rebuild still running.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Forest
{
	public class UnitInformationScene : SceneBase
	{
		/// <summary>
		/// Holds the current list rebuild action; Main waits for it to finish before exiting.
		/// </summary>
		Priratix.IAction changeList;

		UnitParameterViewer parameterViewer;
		UnitListViewer unitListViewer;
		ClassFilter classFilter;

		string selectedClass;

		public UnitInformationScene ()
		{}

		public override string Name
		{
			get{ return "UnitInformation"; }
		}

		protected override IEnumerable<Priratix.IAction> Main ()
		{
			var backup = Priratix.Fade.Instance.transform.localPosition;
			var position = backup;
			position.z = -1000f;
			Priratix.Fade.Instance.transform.localPosition = position;

			var uiOnLive = LoadAsset<GameObject>("ui/veldanix","nico_onlive");
			yield return uiOnLive;

			var OnLiveUI = InstantiateGameObject(uiOnLive.Result,GlobalView.Instance.UIRoot,"nico_onlive");
			OnLiveUI.SetActive(false);
			VeldaNixManager.instance.NicoOnLive = OnLiveUI;

			var unitListLoad = LoadAsset<GameObject>("ui/menu","UnitList");
			yield return unitListLoad;

			var infoLoad = LoadAsset<GameObject>("ui/menu","unit_information");
			yield return infoLoad;

			var filterLoad = LoadAsset<GameObject>("ui/menu","classFilter");
			yield return filterLoad;

			var zukanLoad = LoadAsset<GameObject>("ui/menu","menu_zukan");
			yield return zukanLoad;

			var records = PropertyManager.Instance.SEPropertySheet.Records;

			yield return records["enter"].LoadAssetWithAppend(this);
			yield return records["back"].LoadAssetWithAppend(this);
			yield return records["open"].LoadAssetWithAppend(this);
			yield return records["close"].LoadAssetWithAppend(this);
			yield return records["unit_focus1"].LoadAssetWithAppend(this);
			yield return records["unit_focus2"].LoadAssetWithAppend(this);

			var back = false;
			// The closure only sets a flag, and the wait near the end of Main checks it.
			System.Action backAction = () => back = true;
			BackButton.Instance.OnClicked += backAction;
			BackButton.Instance.gameObject.SetActive(true);

			var unitList_view = InstantiateGameObject (unitListLoad.Result, GlobalView.Instance.UIRoot);
			unitListViewer = unitList_view.transform.FindChild ("list").GetComponent<UnitListViewer> ();

			var parameter_view = InstantiateGameObject (infoLoad.Result, GlobalView.Instance.UIRoot);
			parameterViewer = parameter_view.GetComponent<UnitParameterViewer> ();

			var class_filter = InstantiateGameObject (filterLoad.Result, GlobalView.Instance.UIRoot);

			classFilter = class_filter.GetComponent<ClassFilter> ();

			var zukan = InstantiateGameObject (zukanLoad.Result, GlobalView.Instance.UIRoot);

			var complete = zukan.GetComponent<NumericView>();
			
			// The total counts only the unit records whose CaptureAs is the record itself. Percent
			// is truncated: for example, 30 owned out of 120 gives 25.
			var total = PropertyManager.Instance.UnitPropertySheet.Records.Count(unit=>unit==unit.CaptureAs);
			var percent = (int)((float)UserDataManager.Instance.Units.Count() / (float)total*100.0f);
			complete.SetValue(()=>percent);

			var cr = (RectTransform)classFilter.transform;
			var ur = (RectTransform)unitListViewer.transform.parent;
			var pr = (RectTransform)parameterViewer.transform.FindChild("window");

			// The filter, the list and the parameter window are each moved up by 120.
			Vector2 offset = new Vector2 (0f, 120f);
			cr.anchoredPosition += offset;
			ur.anchoredPosition += offset;
			pr.anchoredPosition += offset;

			selectedClass = "sword";
			
			var unitList = UnitListViewer.GetSortedUnitList(selectedClass);
			var unitInfoList = UserDataManager.Instance.Units;
			// Focuses the first owned unit in sorted sword order. Linq First throws if the user
			// owns no sword unit.
			var target = unitList.First(unit=>unitInfoList.ContainsKey(unit.symbol));

			classFilter.Setup (selectedClass);
			changeList = unitListViewer.Setup (this, selectedClass, target.symbol, false, 44);

			parameterViewer.SetUnit (UserDataManager.Instance.Units[target.symbol], UnitParameterViewer.TextMode.Flavor);

			yield return changeList;
			
			// The handlers are attached only after the first list setup has finished.
			unitListViewer.OnChanged += UpdateUnitParameterView;
			classFilter.OnChanged += ChangeFilter;
			
			yield return Priratix.Fade.In(0.3f);

			classFilter.interactable = true;

			// Back is honoured only when no list rebuild is running, so the scene cannot fade out
			// while ChangeFilterProcess is still working.
			yield return new Priratix.Until( ()=>(back && (changeList == null || changeList.IsFinished)) );

			// Handlers are detached so later clicks and list events no longer reach this scene.
			classFilter.OnChanged -= ChangeFilter;
			unitListViewer.OnChanged -= UpdateUnitParameterView;
			BackButton.Instance.OnClicked -= backAction;

			yield return Priratix.Fade.Out(Color.black, 0.3f);

			
			VeldaNixManager.instance.NicoOnLive = null;

			unitListViewer.gameObject.SetActive (false);

			Priratix.Fade.Instance.transform.localPosition = backup;
		}

		/// <summary>
		/// Owned units play the second focus sound and show their full data with flavor text.
		/// Unowned units play the first and only pass their class symbol to the viewer.
		/// </summary>
		void UpdateUnitParameterView(string unitSymbol)
		{
			if (UserDataManager.Instance.Units.ContainsKey (unitSymbol)) {
				Priratix.SoundManager.Instance.PlaySE ("unit_focus2");
				parameterViewer.SetUnit (UserDataManager.Instance.Units [unitSymbol], UnitParameterViewer.TextMode.Flavor);
			} else {
				Priratix.SoundManager.Instance.PlaySE ("unit_focus1");
				parameterViewer.SetUnit (PropertyManager.Instance.UnitPropertySheet.Records [unitSymbol].Class.symbol);
			}
		}

		void ChangeFilter(string classSymbol,bool statement)
		{
			// Ignores events where the state is false, and a click on the class already selected.
			if (!statement || (classSymbol == selectedClass))
				return;
			
			selectedClass = classSymbol;

			var canvas = classFilter.gameObject.GetComponent<CanvasGroup>();
			canvas.interactable = false;
			
			// The filter and back button stay disabled, and the throbber stays open, until
			// ChangeFilterProcess turns them back on.
			BackButton.Instance.Button.interactable = false;
			Throbber.Instance.Open (1.0f);
			changeList = new Priratix.CoroutineProcessor(ChangeFilterProcess(classSymbol),null,true);
		}
		
		IEnumerable<Priratix.IAction> ChangeFilterProcess(string classSymbol)
		{
			// The first unit in the new class is focused whether or not it is owned, and
			// UpdateUnitParameterView handles both cases.
			var target = UnitListViewer.GetSortedUnitList(classSymbol).First();
			UpdateUnitParameterView (target.symbol);

			yield return unitListViewer.Setup (this, classSymbol, null, false, 32);

			Throbber.Instance.Close ();
			BackButton.Instance.Button.interactable = true;

			var canvas = classFilter.gameObject.GetComponent<CanvasGroup>();
			canvas.interactable = true;

			Priratix.SoundManager.Instance.PlaySE ("enter");
			yield break;
		}
	}
}
