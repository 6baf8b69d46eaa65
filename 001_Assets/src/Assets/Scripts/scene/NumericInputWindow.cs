using System.Collections.Generic;
using Priratix;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace Forest
{
    /// <summary>
    /// 数字を入力するウィンドウ (0〜9 のキー, 1 字消す, OK, キャンセル).
    /// 結果は入力した数字の列, キャンセルなら null.
    /// </summary>
    public class NumericInputWindow : MonoBehaviour, IAction
    {
        [SerializeField]
        private Text promptText;

        [SerializeField]
        private Text numberText;

        /// <summary>0〜9 のキー.</summary>
        [SerializeField]
        private List<Button> keys;

        [SerializeField]
        private Button deleteButton;

        [SerializeField]
        private Button okButton;

        [SerializeField]
        private Button cancelButton;

        public bool IsFinished { get; private set; }

        public string Result { get; private set; }

        /// <summary>
        /// キーを準備する.
        /// </summary>
        public IAction Setup()
        {
            for (int i = 0; i < keys.Count; ++i)
            {
                var callback = new ButtonCallback<int>() { Parameter = i };
                callback.OnClicked += OnKey;
                keys[i].onClick.AddListener(callback.Callback);
            }
            deleteButton.onClick.AddListener(OnDelete);
            okButton.onClick.AddListener(() => Close(numberText.text));
            cancelButton.onClick.AddListener(() => Close(null));
            IsFinished = true;
            gameObject.SetActive(false);
            return Nop.Instance;
        }

        /// <summary>
        /// メッセージ label を見せて入力を受け付ける.
        /// </summary>
        public void Open(string label)
        {
            promptText.text = MessageManager.Instance.Messages[label].Texts[0].Tokens.GetPage(0).ToRichText();
            numberText.text = string.Empty;
            Result = null;
            IsFinished = false;
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
            SoundManager.Instance.PlaySE("open");
        }

        private void OnKey(int digit)
        {
            numberText.text += digit.ToString();
        }

        private void OnDelete()
        {
            var text = numberText.text;
            numberText.text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
        }

        private void Close(string result)
        {
            Result = result;
            IsFinished = true;
            gameObject.SetActive(false);
            SoundManager.Instance.PlaySE(result != null ? "enter" : "close");
        }
    }
}
