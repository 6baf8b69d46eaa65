using UnityEngine;
using UnityEngine.Audio;

namespace Priratix
{
    /// <summary>
    /// AudioSource で再生中の音声のハンドル
    /// </summary>
    public class AudioSourceHandle : IAudioSourceHandle
    {
        // 再生している音声ソース.
        private AudioSource source;

        // ワンショット再生の終了時刻 (Time.unscaledTime).
        private float oneShotEndTime;

        public AudioSourceHandle(AudioSource source, AudioClip clip)
        {
            this.source = source;
            this.clip = clip;
        }

        /// <summary>
        /// 音声ソース. 解放後は null.
        /// </summary>
        public AudioSource AudioSorce
        {
            get { return source; }
        }

        public AudioClip clip { get; private set; }

        /// <summary>
        /// ポーズ中かどうか
        /// </summary>
        public bool IsPaused { get; set; }

        /// <summary>
        /// ワンショット再生かどうか
        /// </summary>
        public bool isOneShot { get; set; }

        public bool loop
        {
            get { return source != null && source.loop; }
            set
            {
                if (source != null)
                {
                    source.loop = value;
                }
            }
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            set
            {
                if (source != null)
                {
                    source.outputAudioMixerGroup = value;
                }
            }
        }

        public float volume
        {
            get { return source != null ? source.volume : 0.0f; }
            set
            {
                if (source != null)
                {
                    source.volume = value;
                }
            }
        }

        /// <summary>
        /// 音声ソースが再生中かどうか (ワンショット再生は含まない)
        /// </summary>
        public bool isPlaying
        {
            get { return source != null && source.isPlaying; }
        }

        /// <summary>
        /// 再生が終わったかどうか. ポーズ中とワンショット再生の終了時刻までは終わっていない.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                if (source == null)
                {
                    return true;
                }
                if (IsPaused || isPlaying)
                {
                    return false;
                }
                return Time.unscaledTime >= oneShotEndTime;
            }
        }

        /// <summary>
        /// ワンショット再生の終了時刻を clip の長さの後にする
        /// </summary>
        public void UpdateOneShotEndTime(AudioClip clip)
        {
            isOneShot = true;
            oneShotEndTime = Mathf.Max(oneShotEndTime, Time.unscaledTime + clip.length);
        }

        public void Stop()
        {
            IsPaused = false;
            oneShotEndTime = 0.0f;
            if (source != null)
            {
                source.Stop();
            }
        }

        /// <summary>
        /// 音声ソースを解放する
        /// </summary>
        public void ClearSource()
        {
            if (source != null)
            {
                source.Stop();
                source.clip = null;
            }
            source = null;
        }
    }
}
