/*
 * Builds one child model per prefab entry under this object, keeps only one of them visible, and
 * ties the chosen model to a Unit. Setup must run first, inside a running Scene. It creates the
 * children, each named by its property symbol, and then calls Switch. Switch looks up the property
 * record by that child name, assigns it to the unit and refills Hp. Update does nothing until
 * children exists; after that it tints through ColoredModel and shows only the child at
 * currentModelIndex.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Priratix;

namespace Forest
{
    /// <summary>
    /// モデルの切り替えを担当するコンポーネントです.
    /// </summary>
    public class CharacterSwitcher : MonoBehaviour
    {
        /// <summary>
        /// このスクリプトが配置されているシーングラフ
        /// </summary>
        private Scene ownerScene;
        
        /// <summary>
        /// 操作対象のユニット
        /// </summary>
        private Unit unit;
        
        /// <summary>
        /// 子オブジェクトの GameObject を入れておくリスト
        /// </summary>
        private GameObject[] children;
        
        /// <summary>
        /// Renderer を操作して色を変えるコンポーネント
        /// </summary>
        private ColoredModel colorChanger;
        
        /// <summary>
        /// 現在表示しているモデルの番号
        /// </summary>
        private int currentModelIndex;
        
        /// <summary>
        /// モデルの数
        /// </summary>
        private int modelCount;
        
        /// <summary>
        /// プレハブを操作するユニット
        /// </summary>
        public Unit TargetUnit
        {
            get { return this.unit; }
        }
        
        /// <summary>
        /// 現在表示しているモデルの添字
        /// </summary>
        public int CurrentModelIndex
        {
            get { return this.currentModelIndex; }
        }
        
        /// <summary>
        /// セットアップします.
        /// </summary>
        /// <param name="targetUnit">プレハブを操作するユニット</param>
        /// <param name="prefabs">プレハブの配列</param>
        /// <param name="defaultIndex">初期状態のプレハブを決めるインデックス</param>
        public void Setup(Unit targetUnit, IEnumerable<Tuple<UnitProperty, GameObject, AnimatorOverrideController>> prefabs, int defaultIndex)
        {
            this.ownerScene = Scene.Current;
            this.unit = targetUnit;
            // Count() walks prefabs once and the foreach walks it again, so the sequence must
            // yield the same items both times; children is sized from this first count.
            this.modelCount = prefabs.Count();
            this.currentModelIndex = defaultIndex;
            this.children = new GameObject[this.modelCount];
            
            // シーン依存オブジェクトの生成が許可されないタイミングではこの処理を行わないように
            // チェックと例外処理を行います.
            if (this.ownerScene == null)
            {
                // Scene.Current is read above, so calling Setup outside a scene ends here, after
                // modelCount and children have already been assigned.
                throw new InvalidOperationException("このメソッドは Scene.Main() の内部から呼び出してください.");
            }
            
            int i = 0;
            foreach (var tup in prefabs)
            {
                // The group is named tup.Item1.symbol, and Switch uses that name as the key into
                // the property sheet, so renaming the object breaks the lookup.
                var newObj = this.ownerScene.CreateGameObject(
                    this.gameObject,
                    tup.Item1.symbol,
                    typeof(UnitAnimation)
                );
                this.ownerScene.InstantiateGameObject(tup.Item2, newObj, null);
                var anim = newObj.AddComponent<Animator>();
                anim.runtimeAnimatorController = tup.Item3;
                this.children[i++] = newObj;
            }
            
            // defaultIndex is not range-checked; a value outside 0..modelCount-1 makes the array
            // access in Switch throw.
            Switch(this.currentModelIndex);
        }

        /// <summary>
        /// モデルを切り替えます.
        /// </summary>
        public void Switch()
        {
            // Wraps around: with 3 models and current index 2, (2 + 1) % 3 gives 0. Because this
            // divides by modelCount, Setup must have run with at least one prefab.
            int index = (this.currentModelIndex + 1) % this.modelCount;
            Switch(index);
        }
        
        /// <summary>
        /// モデルを切り替えます.
        /// </summary>
        /// <param name="index">切り替え先のインデックス</param>
        public void Switch(int index)
        {
            var p = PropertyManager.Instance.UnitPropertySheet;
            this.currentModelIndex = index;
            var model = this.children[this.currentModelIndex];
            this.unit.Property = p.Records[model.name];
            // Hp is refilled after Property is replaced, so MaxHp is read once the new property is
            // in place.
            this.unit.Hp = this.unit.Status.MaxHp;
        }
        
        /// <summary>
        /// Awake イベント
        /// </summary>
        private void Awake()
        {
            // ColoredModel is looked up on this same GameObject, and UpdateColor uses it every
            // frame without a null check.
            this.colorChanger = GetComponent<ColoredModel>();
        }
        
        /// <summary>
        /// Update イベント
        /// </summary>
        private void Update()
        {
            // children stays null until Setup runs, which keeps Update from touching models before
            // they exist.
            if (this.children == null)
            {
                return;
            }
            
            this.UpdateColor();
            
            for (var i = 0; i < this.modelCount; ++i)
            {
                var modelGroup = this.children[i].gameObject;
                // Visibility is reapplied every frame, so Switch only has to change
                // currentModelIndex.
                modelGroup.SetActive(this.currentModelIndex == i);
                var model = modelGroup.transform.GetChild(0).gameObject;
                // Resets the first child of each group to identity rotation every frame, so every
                // group needs at least one child.
                model.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            }
        }
        
        /// <summary>
        /// 色を更新します.
        /// </summary>
        private void UpdateColor()
        {
            var color = Color.white;
            // White is used when there is no unit or the unit is inactive; otherwise the plate
            // color of the unit's class is used.
            if (this.unit != null && this.unit.IsActive)
            {
                color = this.unit.Property.Class.PlateColor;
            }
            this.colorChanger.Color = color;
        }
    }
}
