using System;
using System.Collections.Generic;
using Priratix;
using UnityEngine;
using KiiCorp.Cloud.Storage;

namespace Forest
{
#if DEBUG
    [DebugWindow(Caption = "クエスト ステータス", Order = 10300, Open = true, Close = true, Suspend = true, Resume = true)]
#endif
    public class QuestProperty
    {
        /// <summary>
        /// 識別シンボル
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "シンボル", EditOrder = 0, Order = 100),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string symbol { get; set; }

        /// <summary>
        /// 章
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "章", EditOrder = 20, Order = 150),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int chapter { get; set; }

        /// <summary>
        /// 消費AP
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "消費AP", EditOrder = 40, Order = 200),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public List<int> cost { get; set; }

        /// <summary>
        /// 遊べる条件
        /// </summary>
        public QuestProperty OpenCondition
        {
            get
            {
                if (string.IsNullOrEmpty(openCondition))
                {
                    return null;
                }
                return PropertyManager.Instance.QuestPropertySheet.Records[this.openCondition];
            }
        }

#if DEBUG
        [DebugEntity(Caption = "遊べる条件", EditOrder = 50, Order = 250),
         DebugEditable(Class = typeof(QuestListItemForQuestPropertyEditor), NonState = true)]
#endif
        string openCondition { get; set; }

#if DEBUG
        [DebugEntity(Caption = "アセットバンドル名", EditOrder = 100, Order = 300, Separate = true),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string assetBundle { get; set; }

#if DEBUG
        [DebugEntity(Caption = "アセット名", EditOrder = 120, Order = 400),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string assetName { get; set; }

#if DEBUG
        [DebugEntity(Caption = "地形属性", EditOrder = 130, Order = 500),
         DebugEditableValue(ValueType = DebugEditableValueTypes.SelectionOfEnum)]
#endif
        public List<TerrainKind> terrain { get; set; }
#if DEBUG
        [DebugEntity(Caption = "怪物強さ", EditOrder = 140, Order = 600),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Float)]
#endif
        public List<float> strength { get; set; }

#if DEBUG
        [DebugEntity(Caption = "戦闘終了時の経験値", EditOrder = 150, Order = 700),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public List<int> exp { get; set; }

#if DEBUG
        [DebugEntity(Caption = "戦闘終了時の様々な成功率(%単位)", EditOrder = 155, Order = 800),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public List<int> captureRate { get; set; }

#if DEBUG
        [DebugEntity(Caption = "星獲得条件", EditOrder = 200, Order = 900, Separate = true),
         DebugEditableValue(ValueType = DebugEditableValueTypes.SelectionOfEnum)]
#endif
        public VictoryConditionKind starCondition { get; set; }

#if DEBUG
        [DebugEntity(Caption = "クッキーを使用しない", EditOrder = 201, Order = 1000),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Bool)]
#endif
        public bool starWithoutBomb { get; set; }

#if DEBUG
        [DebugEntity(Caption = "星獲得条件に用いるクッキー名", EditOrder = 205, Order = 1100),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string starCookieStr { get; set; }

        /// <summary>
        /// 星獲得条件に用いるクッキー
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "星獲得条件に用いるクッキー", EditOrder = 210, Order = 1200),
         DebugEditable(Class = typeof(CookieListForQuestPropertyEditor), NonState = true)]
#endif
        public int starCookieInt { get; set; }

        /// <summary>
        /// クリア時にもらうマジックジェムの数
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "クリア時にもらうマジックジェムの数", EditOrder = 250, Order = 1300),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public List<int> jems { get; set; }

        /// <summary>
        /// 宝箱
        /// </summary>
        public UnitProperty Treasure
        {
            get
            {
                if (string.IsNullOrEmpty(this.treasure))
                {
                    return null;
                }
                return PropertyManager.Instance.UnitPropertySheet.Records[this.treasure];
            }
        }

#if DEBUG
        [DebugEntity(Caption = "宝箱", EditOrder = 300, Order = 1400, Separate = true),
         DebugEditable(Class = typeof(UnitListForQuestPropertyEditor), NonState = true)]
#endif
        string treasure { get; set; }

        /// <summary>
        /// チュートリアルで加入するユニット
        /// </summary>
        public UnitProperty TutorialJoin
        {
            get
            {
                if (string.IsNullOrEmpty(this.tutorialJoin))
                {
                    return null;
                }
                return PropertyManager.Instance.UnitPropertySheet.Records[this.tutorialJoin];
            }
        }

#if DEBUG
        [DebugEntity(Caption = "チュートリアルで加入するユニット", EditOrder = 500, Order = 1500, Separate = true),
         DebugEditable(Class = typeof(UnitListForQuestPropertyEditor), NonState = true)]
#endif
        string tutorialJoin { get; set; }

        /// <summary>
        /// ライティング角度
        /// </summary>
        public Vector3 LightAngle
        {
            get { return new Vector3(this.lightAngleX, this.lightAngleY, this.lightAngleZ); }
#if DEBUG
            set
            {
                this.lightAngleX = value.x;
                this.lightAngleY = value.y;
                this.lightAngleZ = value.z;
            }
#endif
        }

#if DEBUG
        [DebugEntity(Caption = "ライティング角度X", EditOrder = 700, Order = 1600),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Float)]
#endif
        float lightAngleX { get; set; }
#if DEBUG
        [DebugEntity(Caption = "ライティング角度Y", EditOrder = 701, Order = 1700),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Float)]
#endif
        float lightAngleY { get; set; }
#if DEBUG
        [DebugEntity(Caption = "ライティング角度Z", EditOrder = 702, Order = 1800),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Float)]
#endif
        float lightAngleZ { get; set; }

        /// <summary>
        /// ライトカラー
        /// </summary>
        public Color LightColor
        {
            get { return Priratix.ColorUtility.ParseHexString(this.lightColor); }
        }

#if DEBUG
        [DebugEntity(Caption = "ライトカラー", EditOrder = 705, Order = 1900),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        string lightColor { get; set; }

#if DEBUG
        [DebugEntity(Caption = "ライト強度", EditOrder = 710, Order = 2000),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Float)]
#endif
        public float lightIntensity { get; set; }

#if DEBUG
        [DebugEntity(Caption = "シャドウ強度", EditOrder = 715, Order = 2100),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Float)]
#endif
        public float shadowStrength { get; set; }

        /// <summary>
        /// 環境色
        /// </summary>
        public Color AmbientColor
        {
            get { return Priratix.ColorUtility.ParseHexString(this.ambient); }
        }

#if DEBUG
        [DebugEntity(Caption = "環境色", EditOrder = 720, Order = 2200),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        string ambient { get; set; }

#if DEBUG
        [DebugEntity(Caption = "混乱攻撃を行うか否か", EditOrder = 1000, Order = 2300, Separate = true),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Bool)]
#endif
        public bool confusion { get; set; }

        /// <summary>
        /// クエスト名
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "クエスト名", Order = 10000),
         DebugEditableTextString(LineCount = 1)]
#endif
        public string name { get { return MessageManager.Instance.Messages[symbol].Texts[0].ToString(); } }

        /// <summary>
        /// クエスト紹介
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "クエスト紹介", Order = 11000),
         DebugEditableTextString(LineCount = 10)]
#endif
        public string introduction { get { return MessageManager.Instance.Messages[symbol].Texts[1].ToString(); } }

        /// <summary>
        /// 消費APを返す.
        /// </summary>
        /// <param name="difficulity">クエストへ挑戦する際の難易度</param>
        public int Cost(Difficulty difficulity)
        {
            var cost = 0;
            switch (difficulity)
            {
                case Difficulty.Normal:
                    cost = this.cost[0];
                    break;
                case Difficulty.Hard:
                    cost = this.cost[1];
                    break;
                case Difficulty.Hell:
                    cost = this.cost[2];
                    break;
            }
            if (UserDataManager.Instance.BasicInfo.ApCostCutIsEnabled)
            {
                cost = cost / 2;
            }
            return cost;
        }
    }
}
