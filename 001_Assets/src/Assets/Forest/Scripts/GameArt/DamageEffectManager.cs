/*
 * Spawns floating damage-number effects from a prefab loaded through a Scene, tracks each one as a
 * DamegeAction, and hands finished or cancelled ones back to a GameObjectCache. SetUp must run
 * first: it creates the parent object and starts the asset load. Until that load has finished,
 * Create drops its requests. Update then polls the tracked actions each frame and destroys the
 * instances whose actions report finished.
 */
namespace Forest {
		using Priratix;
		using System.Linq;
		using UnityEngine;
		using System.Collections.Generic;
		using Math = System.Math;

		[RequireComponent(typeof(DamageEffectManager))]
		public class DamageEffectManager : MonoBehaviour {
				private IAction<GameObject> loadAction;
				private Scene ownerScene;
				private GameObjectCache cache;
				private static DamageEffectManager instance;
				private GameObject root;

				private List<DamegeAction> actions = new List<DamegeAction>();

				/// <summary>
				/// Builds the host GameObject on first use and gives it both this component and the
				/// GameObjectCache that the Cache property later fetches with GetComponent.
				/// </summary>
				public static DamageEffectManager Instance {
						get {
								if (instance == null) {
										var obj = new GameObject("DamageEffectManager", new System.Type[] {
												typeof(DamageEffectManager),
												typeof(GameObjectCache),
										});
										instance = obj.GetComponent<DamageEffectManager>();
								}
								return instance;
						}
				}

				public bool IsFinished {
						get {
								return actions.Count(action => !action.IsFinished) == 0;
						}
				}

				public IAction SetUp(Scene scene) {
						ownerScene = scene;
						root = ownerScene.CreateGameObject(GlobalView.Instance.UIRoot, "DamageEffects", null);
						loadAction = ownerScene.LoadAsset<GameObject>("ui/game", "damageView");
						return loadAction;
				}

				public void Create(int number, Vector3 unitPosition, Color color) {
						// Damage reported before the prefab has loaded is discarded, not queued.
						if (!loadAction.IsFinished) { return; }
						var effect = Cache.Instantiate(ownerScene, loadAction.Result, root, true, "damage_" + number);
						var numericView = effect.GetComponent<NumericView>();
						numericView.SetValue(() => number);
						numericView.Update();
						actions.Add(new DamegeAction(effect, color, unitPosition));
				}

				public void Cancel() {
						foreach (var action in actions) {
								action.Cancel();
								Cache.DestroyInstance(action.gameObject);
						}
						// Every instance has already been released in the loop above, so the whole
						// list can be emptied in one step.
						actions.RemoveRange(0, actions.Count);
				}

				public void Update() {
						// The null check covers frames that run before SetUp has assigned
						// loadAction.
						if (loadAction == null || !loadAction.IsFinished) { return; }
						foreach (var action in actions) {
								if (action.IsFinished) {
										Cache.DestroyInstance(action.gameObject);
								}
						}
						// Instances are released in the loop first, because after RemoveAll the
						// references needed to find them are gone.
						actions.RemoveAll(action => action.IsFinished);
				}

				/// <summary>
				/// Splits a non-negative value into its decimal digits, most significant first: 305
				/// yields 5, 0, 3 from the loop, which reverse to 3, 0, 5.
				/// </summary>
				private List<int> GetNumberList(int value) {
						var intList = new List<int>();
						var length = value.ToString().Length;
						for (int i = 0; i < length; ++i) {
								var num = value % 10;
								value /= 10;
								intList.Add(num);
						}
						intList.Reverse();

						return intList;
				}

				private GameObjectCache Cache {
						get {
								if (cache == null) { cache = GetComponent<GameObjectCache>(); }
								return cache;
						}
				}
		}
}
