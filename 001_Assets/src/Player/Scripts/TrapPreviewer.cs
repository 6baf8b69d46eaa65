/*
 * Shows where and how a unit's trap would be placed, driven by polling from Update. Each frame
 * Update hides the loading indicator and stops if the scene or unit is missing or the terrain is
 * not buildable. Otherwise it clears a finished load, shows the indicator while a load runs, and
 * calls LoadModel when the unit's Property differs from the last one loaded. LoadModel removes the
 * old model and runs LoadModel_Process as a coroutine. That process moves the preview ahead by the
 * trap distance, loads the model and controller from "units", rotates it and records the property.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Priratix;

namespace Forest
{
    /// <summary>
    /// Unit を操作し設置予定の罠のプレビューを表示するコンポーネントです.
    /// </summary>
    [PrefabSpecialization]
    public class TrapPreviewer : MonoBehaviour
    {
        /// <summary>
        /// アニメーションのコンポーネント
        /// </summary>
        private Animator animator;
        
        /// <summary>
        /// ローディングを表すオブジェクト
        /// </summary>
        private GameObject throbber;
        
        /// <summary>
        /// このユニットが表示されているシーングラフ
        /// </summary>
        private OrganizeScene ownerScene;

        /// <summary>
        /// このコンポーネントを操作している Unit
        /// </summary>
        private Unit unit;
        
        /// <summary>
        /// 最後に読み込んだプロパティ
        /// </summary>
        private UnitProperty currentProp;
        
        /// <summary>
        /// モデルをロードしているアクション
        /// </summary>
        private IAction loading;
        
        /// <summary>
        /// プレビューのモデルの向き
        /// </summary>
        [SerializeField]
        private Direction direction;
        
        /// <summary>
        /// プレビューのモデルの向き
        /// </summary>
        public Direction Direction
        {
            get { return this.direction; }
            set { this.direction = value; }
        }
        
        /// <summary>
        /// このユニットが表示されているシーングラフ.
        /// </summary>
        /// <value>本オブジェクトのシーングラフ.</value>
        public OrganizeScene OwnerScene
        {
            get
            {
                return this.ownerScene;
            }
            set
            {
                this.ownerScene = value;
            }
        }
        
        /// <summary>
        /// このコンポーネントを操作している Unit
        /// </summary>
        /// <value>このコンポーネントを操作している Unit</value>
        public Unit TargetUnit
        {
            get
            {
                return this.unit;
            }
            set
            {
                this.unit = value;
            }
        }
        
        /// <summary>
        /// Reads the terrain entry whose index is the integer value of the preview direction; it
        /// dereferences ownerScene, so callers must check that first.
        /// </summary>
        public bool IsBuildable
        {
            get
            {
                var terrain = ownerScene.CurrentLevel.terrain[(int)direction];
                return terrain.IsTrapBuildable();
            }
        }
        
        /// <summary>
        /// Update イベント.
        /// </summary>
        private void Update()
        {
            // The null checks come first because IsBuildable reads ownerScene; short-circuiting
            // keeps it from running while the scene is unset.
            if (ownerScene == null || unit == null || !IsBuildable)
            {
                throbber.SetActive(false);
                return;
            }
            
            // A finished load is dropped here so that LoadModel, which refuses to start while
            // loading is set, can begin a new one later.
            if (loading != null && loading.IsFinished)
            {
                loading = null;
            }

            throbber.SetActive(loading != null);
            
            // プロパティが切り替わっている場合は、3D モデルを読み込み直します.
            if (currentProp != unit.Property)
            {
                // currentProp is only updated near the end of a load, so this condition stays true
                // while a load runs; the loading guard in LoadModel keeps a second load from
                // starting meanwhile.
                LoadModel();
            }
        }
        
        /// <summary>
        /// Awake イベント
        /// </summary>
        private void Awake()
        {
            // Both children are looked up by name and must exist: Update uses throbber and
            // LoadModel uses animator without null checks.
            animator = this.transform.FindChild("animNode").GetComponent<Animator>();
            throbber = this.transform.FindChild("throbber").gameObject;
        }
        
        /// <summary>
        /// ユニットの 3D モデルを読み込みます.
        /// </summary>
        /// <returns>プロセス</returns>
        private IAction LoadModel()
        {
            // While a load is in progress nothing is torn down, and Nop.Instance is returned
            // instead of a new action.
            if (loading != null)
            {
                return Nop.Instance;
            }
            
            // Clearing the controller and destroying the first child under the animator node
            // removes the previous preview before the new one is built.
            animator.runtimeAnimatorController = null;
            
            if (animator.transform.childCount > 0)
            {
                var child = animator.transform.GetChild(0);
                if (child != null)
                {
                    ownerScene.DestroyGameObject(child.gameObject);
                }
            }
            
            loading = new CoroutineProcessor(LoadModel_Process());
            return loading;
        }
        
        /// <summary>
        /// ユニットの 3D モデルを読み込みます.
        /// </summary>
        /// <returns>プロセス</returns>
        private IEnumerable<IAction> LoadModel_Process()
        {
            // When the builder has no trap, or the trap has no unit property, currentProp becomes
            // null and no model is created.
            var trapProp = unit.Generation.Trap;
            if (trapProp == null)
            {
                currentProp = null;
                yield break;
            }
            
            var trapUnitProp = trapProp.Unit;
            if (trapUnitProp == null)
            {
                currentProp = null;
                yield break;
            }
            
            var loc = unit.Location;
            // Steps the location one cell per unit of distance; with distance 2 it moves two cells
            // in the preview direction.
            for (var i = 0; i < trapProp.distance; ++i)
            {
                loc.AddDirection(direction);
            }
            var pos = GameView.LocationToWorldPosition(loc);
            transform.localPosition = pos;
            
            var assetBundleName = "units";
            var modelName = trapUnitProp.model;
            var animAssetBundleName = "units";
            var animName = trapUnitProp.animCtrl;
            
            var prefabLoading =
                ownerScene.LoadAsset<GameObject>(assetBundleName, modelName);
            yield return prefabLoading;
            var prefab = prefabLoading.Result;
            
            var obj = ownerScene.InstantiateGameObject(prefab, animator.gameObject);
            // The instance stays hidden until its animator controller has been assigned and the
            // preview has been rotated.
            obj.SetActive(false);
            
            var animLoading =
                ownerScene.LoadAsset<AnimatorOverrideController>(animAssetBundleName, animName);
            yield return animLoading;
            var animCtrl = animLoading.Result;
            animator.runtimeAnimatorController = animCtrl;
            
            var angle = CalcAngle(trapUnitProp);
            transform.localRotation = Quaternion.Euler(0f, angle, 0f);
            
            // Records the builder's own Property, not the trap's, because that is what Update
            // compares against.
            currentProp = unit.Property;
            obj.SetActive(true);
            yield return null;
        }
        
        /// <summary>
        /// ユニットの角度を計算します.
        /// </summary>
        /// <param name="unitProp">ユニットのプロパティ</param>
        /// <returns>角度(0⇔北, 90⇔東, 180⇔南, 270⇔西)</returns>
        private float CalcAngle(UnitProperty unitProp)
        {
            // Traps whose property sets fixDir face angle 0 whatever the preview direction is.
            if (unitProp.fixDir)
            {
                return 0f;
            }
            return DirectionToAngle(this.direction);
        }
        
        /// <summary>
        /// Direction を角度に変換します.
        /// </summary>
        /// <param name="dir">方向</param>
        /// <returns>角度(0⇔北, 90⇔東, 180⇔南, 270⇔西)</returns>
        private float DirectionToAngle(Direction dir)
        {
            // Direction value 0 gives 90 degrees, 1 gives 180, 2 gives 270 and 3 gives 360, which
            // points the same way as 0.
            return (float) (90 * ((int) dir + 1));
        }
    }
}
