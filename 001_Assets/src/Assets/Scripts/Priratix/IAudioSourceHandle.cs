using UnityEngine;
using UnityEngine.Audio;

namespace Priratix
{
    /// <summary>
    /// 再生中の音声のハンドル
    /// </summary>
    public interface IAudioSourceHandle : IAction
    {
        /// <summary>
        /// 再生している音声クリップ
        /// </summary>
        AudioClip clip { get; }

        /// <summary>
        /// ループ再生するかどうか
        /// </summary>
        bool loop { get; set; }

        /// <summary>
        /// 出力先のミキサーグループ
        /// </summary>
        AudioMixerGroup outputAudioMixerGroup { set; }

        /// <summary>
        /// 再生を止める
        /// </summary>
        void Stop();
    }
}
