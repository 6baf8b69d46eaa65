using Priratix;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace Forest
{
    /// <summary>
    /// 引き継ぎ ID を見せるダイアログ. OK が押されるまで開いている.
    /// </summary>
    public class MovingIDDialog : MonoBehaviour, IAction
    {
        [SerializeField]
        private Text idText;

        [SerializeField]
        private Button okButton;

        public bool IsFinished { get; private set; }

        /// <summary>
        /// ID を見せる.
        /// </summary>
        public IAction Open(string id)
        {
            idText.text = id;
            IsFinished = false;
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
            SoundManager.Instance.PlaySE("open");
            return this;
        }

        void Awake()
        {
            okButton.onClick.AddListener(OnOk);
            IsFinished = true;
            gameObject.SetActive(false);
        }

        private void OnOk()
        {
            IsFinished = true;
            gameObject.SetActive(false);
            SoundManager.Instance.PlaySE("close");
        }
    }
}
