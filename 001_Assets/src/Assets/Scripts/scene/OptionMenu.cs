using System;
using Priratix;
using UnityEngine;
using UnityEngine.UI;

namespace Forest
{
    /// <summary>
    /// オプションのメニュー. 音のオン・オフと, 引き継ぎ (ID の発行と入力) のボタンを持つ.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class OptionMenu : MonoBehaviour
    {
        /// <summary>
        /// 音量の設定.
        /// </summary>
        public enum SoundVolume
        {
            Off,
            On,
        }

        [SerializeField]
        private Button soundOnButton;

        [SerializeField]
        private Button soundOffButton;

        [SerializeField]
        private Button saveButton;

        [SerializeField]
        private Button loadButton;

        public event Action<SoundVolume> OnChangeVolume;

        public event Action OnSave;

        public event Action OnLoad;

        /// <summary>
        /// ボタンを押せるかどうか.
        /// </summary>
        public bool interactable
        {
            set { GetComponent<CanvasGroup>().interactable = value; }
        }

        /// <summary>
        /// ボタンを準備する.
        /// </summary>
        public IAction Setup()
        {
            soundOnButton.onClick.AddListener(() => ChangeVolume(SoundVolume.On));
            soundOffButton.onClick.AddListener(() => ChangeVolume(SoundVolume.Off));
            saveButton.onClick.AddListener(() => { if (OnSave != null) { OnSave(); } });
            loadButton.onClick.AddListener(() => { if (OnLoad != null) { OnLoad(); } });
            return Nop.Instance;
        }

        private void ChangeVolume(SoundVolume volume)
        {
            if (OnChangeVolume != null)
            {
                OnChangeVolume(volume);
            }
        }
    }
}
