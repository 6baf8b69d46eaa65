namespace Priratix
{
    /// <summary>
    /// フェードアウトしてポーズするタスク
    /// </summary>
    public class SoundFadeoutWithPause : Interpolation<float>
    {
        public SoundFadeoutWithPause(AudioSourceHandle handle, float fadeout)
            : base(handle.volume, 0.0f, fadeout, InterpolationAlgorithms.FloatLerp, v => {
                handle.volume = v;
                if (v <= 0.0f && handle.AudioSorce != null)
                {
                    handle.AudioSorce.Pause();
                    handle.IsPaused = true;
                }
            })
        {
        }
    }
}
