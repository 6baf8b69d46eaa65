/*
 * Shows the retire-or-continue choice after a loss and reports the choice as an IAction result,
 * finishing as soon as a button stores a non-None Result. Awake resets the state, always wires the
 * retire button, and wires the continue button only when the free gacha has been done; otherwise
 * that button is made non-interactable and gets no listener. Reset must be called before showing
 * the menu again, or IsFinished stays true from the last choice.
 */
using UnityEngine;
using UnityEngine.UI;
using Priratix;

namespace Forest
{
    /// <summary>
    /// コンティニューの選択メニュー
    /// </summary>
    public class ContinueMenu : MonoBehaviour, IAction, IAction<ContinueMenu.MenuResult>
    {
        /// <summary>
        /// ContinueMenuの結果
        /// </summary>
        public enum MenuResult
        {
            None, ///< 未選択
            Retire, ///< リタイア
            Continue, ///< コンティニュー
        }

        [SerializeField]
        GameObject dropInformation;

        public bool IsFinished
        {
            get { return Result != MenuResult.None; }
        }

        public MenuResult Result { get; private set; }

        public void Reset()
        {
            Result = MenuResult.None;
        }

        public bool IsDroppedUnit
        {
            set { dropInformation.SetActive(value); }
        }


        void Awake()
        {
            Reset();

            Button button = transform.FindChild("lose_window/button_give_up").GetComponent<Button>();
            var retire = new ButtonCallback<MenuResult>{ Parameter = MenuResult.Retire };
            retire.OnClicked += Callback;
            button.onClick.AddListener(retire.Callback);

            button = transform.FindChild("lose_window/button_continue").GetComponent<Button>();
            // Read once in Awake, so a later change to this flag does not re-enable the continue
            // button while this component lives.
            var isContinueable = UserDataManager.Instance.BasicInfo.FreeGachaIsDone;
            button.interactable = isContinueable;
            if (isContinueable)
            {
                var cont = new ButtonCallback<MenuResult>{ Parameter = MenuResult.Continue };
                cont.OnClicked += Callback;
                button.onClick.AddListener(cont.Callback);
            }
        }

        /// <summary>
        /// Every click plays the enter sound and overwrites Result, so a second click before the
        /// caller reacts replaces the first choice.
        /// </summary>
        void Callback(MenuResult result)
        {
            SoundManager.Instance.PlaySE("enter");
            Result = result;
        }
    }
}
