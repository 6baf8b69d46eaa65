/*
 * Loads unit preview models into eight panels under this object, links trap previewers to party
 * members, and turns clicks on those models into selection callbacks. Setup or UpdateModels stores
 * the party and starts SetupProcess in a CoroutineProcessor. Update stays idle until that
 * processor reports finished and InputEnabled is true. Setup must run first, from inside an
 * OrganizeScene, because UpdateModels reuses the ownerScene that Setup stored.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Priratix;

namespace Forest
{
	/// <summary>
	/// パーティ編成画面上のパーティの動作を担当します.
	/// </summary>
	public class PartyOrganizer : MonoBehaviour
	{
		/// <summary>
		/// クリック（タップ）を受け付けるかどうかを取得、設定します.
		/// 
		/// <c>false</c> をセットすると、 <see cref="Update"/> によるクリック判定を停止します.
		/// <c>true</c> をセットすると、 <see cref="Update"/> によるクリック判定を再開します.
		/// </summary>
		public bool InputEnabled { get; set; }
		
		/// <summary>
		/// キャラクタが選ばれた際の動作.
		/// 
		/// 引数にはクリックされたキャラクタ（正確にはキャラクタのマネージャ）の
		/// <see cref="UnityEngine.GameObject"/> が入ります.
		/// </summary>
		public Action<GameObject> OnSelectCharacter;
		
		/// <summary>
		/// パーティの編成を行います.
		/// </summary>
		/// <param name="party">編成を行うパーティのコレクション</param>
		public IAction Setup(Party party, IEnumerable<string> unitNames)
		{
			// Scene.Current must be an OrganizeScene. The party is stored before the check, so it
			// is kept even when the exception is thrown.
			ownerScene = Scene.Current as OrganizeScene;
			targetParty = party;
			if(ownerScene == null)
			{
				throw new InvalidOperationException("このメソッドは OrganizeScene.Main() の内部から呼び出してください.");
			}
			setupAction = new CoroutineProcessor(SetupProcess(new List<string>(unitNames)));
			return setupAction;
		}
		
		/// <summary>
		/// モデルと罠の表示を更新します.
		/// </summary>
		/// <returns>Setupの結果</returns>
		public IAction UpdateModels(Party party, IEnumerable<string> unitNames)
		{
			targetParty = party;
			// ownerScene is not set here, so this relies on an earlier Setup call.
			setupAction = new CoroutineProcessor(SetupProcess(new List<string>(unitNames)));
			return setupAction;
		}
		
		/// <summary>
		/// Unity の Update メソッドです.
		/// <c>Input.GetMouseButtonDown</c> を利用して、クリック（タップ）を判定します.
		/// </summary>
		void Update()
		{
			// Clicks are ignored until the current setup coroutine has finished and input is
			// enabled.
			if(setupAction == null || !setupAction.IsFinished)
			{
				return;
			}
			if(!InputEnabled)
			{
				return;
			}
			
			var camera = GlobalView.Instance.MainCamera;
			
			if(Input.GetMouseButtonDown(0))
			{
				RaycastHit hit;
				var ray = camera.ScreenPointToRay(Input.mousePosition);
				if(Physics.Raycast(ray, out hit))
				{
					var target = hit.collider.gameObject;
					// Only colliders that are direct children of this organizer count. Hits on
					// anything else, including deeper descendants, are dropped.
					if(target.transform.parent == transform)
					{
						//選択されたキャラクタの親(コライダ自体を持っていない)
						this.OnSelectCharacter(target);
					}
				}
			}
		}
		
		/// <summary>
		/// キャラクタのセンサーの初期化を行います.
		/// </summary>
		/// <param name="namePrefix">罠スロットのパネルのPrefix</param>
		/// <param name="index0">罠スロットのオブジェクトのインデックス</param>
		/// <param name="index1">罠スロットのオブジェクトのインデックス</param>
		/// <param name="index2">罠スロットのオブジェクトのインデックス</param>
		private void SetupTrapPreviewers(string namePrefix, int index0, int index1, int index2)
		{
			// Child namePrefix+i receives Members[slots[i]]. For example, trapPreviewer_L0, L1 and
			// L2 get members 0, 3 and 5.
			int[] slots = { index0, index1, index2 };
			for(int i = 0; i < 3; i ++)
			{
				var prefabObj = transform.FindChild(namePrefix + i.ToString()).GetComponent<PrefabReference>().Body;
				var previewer = prefabObj.GetComponent<TrapPreviewer>();
				previewer.OwnerScene = this.ownerScene;
				previewer.TargetUnit = targetParty.Members[slots[i]];
			}
		}
		
		/// <summary>
		/// モデルを読み込むAction
		/// </summary>
		/// <value>The load actions.</value>
		private IEnumerable<IAction> LoadUnitModels(List<string> unitNames)
		{
			var unitPropSheet = PropertyManager.Instance.UnitPropertySheet;
			var settings = new List<Tuple<UnitProperty, GameObject, string>>();
			foreach(var unitName in unitNames)
			{
				var unitProp = unitPropSheet.Records[unitName];
				var modelAssetBundleName = "units";
				// Models are loaded one at a time from the units bundle, and each load is yielded
				// before the next starts.
				var modelLoading = ownerScene.LoadAsset<GameObject>(modelAssetBundleName, unitProp.previewModel);
				yield return modelLoading;
				var modelPrefab = modelLoading.Result;
				settings.Add(Tuple.Create(unitProp, modelPrefab, modelAssetBundleName));
			}
			// １つなら8つにして指定. 4つなら4つずつにして指定.
			for(int i = 0; i < 8; i ++)
			{
				var panel = transform.FindChild("panel_" + i);
				var modelViewer = panel.GetComponent<UnitModelViewer>();
				var unit = targetParty.Members[i];
				// Names repeat across the eight panels by modulo. With one name every panel uses
				// it; with four names, panel 5 uses name 1 (5 % 4). An empty list makes the modulo
				// throw DivideByZeroException.
				var setting = settings[i % unitNames.Count];
				unit.Property = setting.Item1;
				// Hp is set only after the new Property has been assigned to the unit.
				unit.Hp = unit.Status.MaxHp;
				modelViewer.Setup(ownerScene, unit, setting.Item2);
			}
		}
		
		/// <summary>
		/// キャラクタの設定を行います.
		/// </summary>
		/// <returns>The process.</returns>
		/// <param name="unitNames">パーティメンバーのキャラクタ名.</param>
		IEnumerable<IAction> SetupProcess(List<string> unitNames)
		{
			yield return new CoroutineProcessor(LoadUnitModels(unitNames));
			//センサーの生成
			SetupTrapPreviewers("trapPreviewer_L", 0, 3, 5);
			SetupTrapPreviewers("trapPreviewer_U", 0, 1, 2);
			SetupTrapPreviewers("trapPreviewer_R", 2, 4, 7);
			SetupTrapPreviewers("trapPreviewer_D", 5, 6, 7);
			yield return null;
		}
		
		/// <summary>
		/// 編成対象のパーティ.
		/// </summary>
		private Party targetParty;
		public Party TargetParty { get { return this.targetParty; } }
		
		private IAction setupAction;
		
		private OrganizeScene ownerScene;
	}
}
