namespace Priratix
{
    /// <summary>
    /// フェードアウトして再生を止めるタスク
    /// </summary>
    public class StopAction : Interpolation<float>
    {
        public StopAction(AudioSourceHandle handle, float fadeout)
            : base(handle.volume, 0.0f, fadeout, InterpolationAlgorithms.FloatLerp, v => {
                handle.volume = v;
                if (v <= 0.0f)
                {
                    handle.Stop();
                }
            })
        {
        }
    }
}
