/*
 * Drives the gacha selection menu: four buttons are matched by index to fixed gacha symbols. Awake
 * attaches each button's property to its click, and UpdateButtons refreshes the labels and enables
 * buttons by remaining stock and free-gacha state. A gacha click stores the chosen property in
 * Result and finishes the menu, while the guide button only opens an explanation dialog. Reset
 * must be called before reuse, because finished clicks are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Priratix;

namespace Forest
{
    /// <summary>
    /// ガチャシーンのメニュー
    /// </summary>
    public class GachaMenu : MonoBehaviour, IAction, IAction<Tuple<GachaScene.MenuResult, GachaProperty>>
    {
        [SerializeField]
        Button guideButton;

        [SerializeField]
        List<Button> buttonList = new List<Button>();
        /// <summary>
        /// The order must match buttonList, since both are read by the same index; buttonList needs
        /// at least four entries.
        /// </summary>
        readonly string[] symbols = new string[]{ "x1", "x11", "premium_x1", "premium_x11" };

        public Tuple<GachaScene.MenuResult, GachaProperty> Result { get; private set; }

        public bool IsFinished
        {
            get;
            set;
        }

        public void UpdateButtons(Dictionary<string, int> remainingUnitCount, bool isFreeGacha)
        {
            var gacha = PropertyManager.Instance.GachaPropertySheet.Records;
            for (var i = 0; i < symbols.Length; i++)
            {
                var button = buttonList[i];
                var property = gacha[symbols[i]];

                // A button is usable only if the remaining stock covers one full draw: 10 units
                // left for an 11-draw gives false and shows the sold-out image.
                var isInteractable = remainingUnitCount[property.symbol] >= property.count;
                // Read as (!isFreeGacha || symbol is "premium_x1") ? isInteractable : false, so
                // during the free gacha only the single premium button can be enabled.
                button.interactable = !isFreeGacha || symbols[i] == "premium_x1" ? isInteractable : false;
                var gachaButton = button.GetComponent<GachaButton>();
                gachaButton.Setup(property);

                // 品切れ表示
                if (gachaButton.SaledImage)
                {
                    gachaButton.SaledImage.enabled = !isInteractable;
                }
            }
        }

        public void ResetButtonMaskColor()
        {
            for(var i = 0;i < buttonList.Count;i++)
            {
                // Each button needs a "mask" child holding an Image, which is made fully
                // transparent here.
                var selected = buttonList[i].transform.FindChild("mask");
                var mask = selected.GetComponent<Image>();
                mask.color = Color.clear; 
            }
        }


        public void Reset()
        {
            IsFinished = false;
            // Gives Result a fresh None/null pair, which OnSelectedGacha later fills in place.
            Result = new Tuple<GachaScene.MenuResult, GachaProperty>( GachaScene.MenuResult.None, null );
        }

        void Awake()
        {
            IsFinished = false;
            Result = new Tuple<GachaScene.MenuResult, GachaProperty>( GachaScene.MenuResult.None, null );

            var gacha = PropertyManager.Instance.GachaPropertySheet.Records;
            for(var i = 0;i < symbols.Length;i++)
            {
                var symbol = symbols[i];
                var button = buttonList[i];
                var onClicked = new ButtonCallback<GachaProperty>(){ Parameter = gacha[symbol] };
                onClicked.OnClicked += OnSelectedGacha;
                button.onClick.AddListener( onClicked.Callback );
            }
            guideButton.onClick.AddListener(OnSelectedGuide);
        }

        void OnSelectedGacha( GachaProperty property )
        {
            // Ignores further clicks until Reset, so the first selection wins.
            if (IsFinished)
            {
                return;
            }

            // Fills the existing Result object rather than creating a new one; the menu result is
            // always None here and the chosen property carries the selection.
            Result.Item1 = GachaScene.MenuResult.None;
            Result.Item2 = property;
            IsFinished = true;
            SoundManager.Instance.PlaySE("enter");
        }

        void OnSelectedGuide()
        {
            if (IsFinished)
            {
                return;
            }
            SoundManager.Instance.PlaySE("enter");
            // Opening the explanation does not finish the menu.
            MessageDialog.Open("explain_gacha");
        }
    }
}
