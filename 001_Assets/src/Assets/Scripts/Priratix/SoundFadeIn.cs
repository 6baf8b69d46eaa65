namespace Priratix
{
    /// <summary>
    /// 音量を目標までフェードインするタスク
    /// </summary>
    public class SoundFadeIn : Interpolation<float>
    {
        public SoundFadeIn(AudioSourceHandle handle, float duration, float targetVolume)
            : base(handle.volume, targetVolume, duration, InterpolationAlgorithms.FloatLerp, v => handle.volume = v)
        {
        }
    }
}
