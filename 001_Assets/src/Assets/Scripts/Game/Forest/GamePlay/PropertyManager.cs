using System;
using System.Collections.Generic;
using Priratix;
using UnityEngine;

namespace Forest
{
    /// <summary>
    /// ゲームのプロパティシートを保持する.
    /// シートはアセットバンドル property に, シートごとの TextAsset (<see cref="PropertySheetReader"/> の形式) として入っている.
    /// </summary>
    public class PropertyManager
    {
        /// <summary>
        /// プロパティシートのアセットバンドル名.
        /// </summary>
        public const string AssetBundleName = "property";

        private static PropertyManager instance;

        /// <summary>
        /// インスタンスを取得する.
        /// </summary>
        public static PropertyManager Instance
        {
            get { return instance ?? (instance = new PropertyManager()); }
        }

        public PropertySheet<string, AttackProperty> AttackPropertySheet { get; private set; }
        public PropertySheet<string, BGMProperty> BGMPropertySheet { get; private set; }
        public PropertySheet<int, ChapterProperty> ChapterPropertySheet { get; private set; }
        public PropertySheet<string, ClassProperty> ClassPropertySheet { get; private set; }
        public PropertySheet<int, ExpProperty> ExpPropertySheet { get; private set; }
        public PropertySheet<string, GachaProperty> GachaPropertySheet { get; private set; }
        public PropertySheet<string, JemCostProperty> JemCostPropertySheet { get; private set; }
        public PropertySheet<string, QuestProperty> QuestPropertySheet { get; private set; }
        public PropertySheet<string, SEProperty> SEPropertySheet { get; private set; }
        public PropertySheet<string, ShopItemProperty> ShopItemPropertySheet { get; private set; }
        public PropertySheet<string, SkillProperty> SkillPropertySheet { get; private set; }
        public PropertySheet<string, TrapProperty> TrapPropertySheet { get; private set; }
        public PropertySheet<string, UnitProperty> UnitPropertySheet { get; private set; }

        /// <summary>
        /// アセットバンドルからすべてのシートを読み込む. アセットバンドルは owner の所有物になる.
        /// </summary>
        public IAction Initialize(Scene owner)
        {
            return new CoroutineProcessor(InitializeProcess(owner));
        }

        private IEnumerable<IAction> InitializeProcess(Scene owner)
        {
            var bundle = owner.LoadAssetBundle(AssetBundleName);
            yield return bundle;
            if (bundle.Result != HttpResult.Success)
            {
                throw new AssetException(AssetBundleName + " を読み込めません. (" + bundle.ErrorMessage + ")");
            }

            yield return Load<string, AttackProperty>(owner, "attack", s => AttackPropertySheet = s);
            yield return Load<string, BGMProperty>(owner, "bgm", s => BGMPropertySheet = s);
            yield return Load<int, ChapterProperty>(owner, "chapter", s => ChapterPropertySheet = s);
            yield return Load<string, ClassProperty>(owner, "class", s => ClassPropertySheet = s);
            yield return Load<int, ExpProperty>(owner, "exp", s => ExpPropertySheet = s);
            yield return Load<string, GachaProperty>(owner, "gacha", s => GachaPropertySheet = s);
            yield return Load<string, JemCostProperty>(owner, "jem_cost", s => JemCostPropertySheet = s);
            yield return Load<string, QuestProperty>(owner, "quest", s => QuestPropertySheet = s);
            yield return Load<string, SEProperty>(owner, "se", s => SEPropertySheet = s);
            yield return Load<string, ShopItemProperty>(owner, "shop_item", s => ShopItemPropertySheet = s);
            yield return Load<string, SkillProperty>(owner, "skill", s => SkillPropertySheet = s);
            yield return Load<string, TrapProperty>(owner, "trap", s => TrapPropertySheet = s);
            yield return Load<string, UnitProperty>(owner, "unit", s => UnitPropertySheet = s);
        }

        private static IAction Load<TKey, TRecord>(Scene owner, string assetName, Action<PropertySheet<TKey, TRecord>> setter)
        {
            var load = owner.LoadAsset<TextAsset>(AssetBundleName, assetName);
            return new ActionListener<TextAsset>(load, text => setter(PropertySheetReader.Read<TKey, TRecord>(assetName, text.text)));
        }
    }
}
