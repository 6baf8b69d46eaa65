/*
 * Each frame while active, this component asks the Android SDK wrapper how many audio samples it
 * needs for the elapsed frame time. It reads that many samples per channel from the AudioListener
 * output and passes the per-channel arrays to the wrapper. Start must run before Update, because
 * Update depends on the channel count and the two-slot array that Start sets up.
 */
using UnityEngine;

/// <summary>
/// VeldaNixSDKのAndroid実装が必要とする主音声情報を、スクリプトからプラグインに渡すコンポーネントです。
/// カメラオブジェクトなどと合わせて持つコンポーネントに追加し、Inspectorから有効化してください。
/// iOS用実装の場合には効果がないので、無効状態にしておく必要があります。
/// </summary>
public class VeldaNixAudioAndroid : MonoBehaviour {
    /// <summary>
    /// オーディオデータのプラグインへの転送を有効にするかどうか。
    /// </summary>
    public bool active = false;

    /// <summary>
    /// チャンネル数を保持しておくフィールドです。
    /// </summary>
    private int channels;

    /// <summary>
    /// オーディオデータを保持しておくフィールドです。
    /// </summary>
    private float[][] audioData;
    
    /// <summary>
    /// Startコールバックです。
    /// </summary>
    void Start() {
        // チャンネル数は現在の再生出力に応じた数を設定する
        channels = (AudioSettings.speakerMode == AudioSpeakerMode.Mono) ? 1 : 2;
        // Two slots are allocated whatever the channel count, because onUpdateAudioData always
        // receives slots 0 and 1; when channels is 1, only slot 0 is filled.
        audioData = new float[2][];
    }

    /// <summary>
    /// Updateコールバックです。
    /// </summary>
    void Update() {
        if (!active) {
            return;
        }
        
        // The property getter does a JNI class lookup and a static call on every access, so it is
        // read once here and reused for both calls below.
        AndroidJavaObject unityWrapper = this.unityWrapper;

        // 必要サンプル数を取得する    
        int numberOfSamples = unityWrapper.Call<int>("getNumberOfRequiredAudioSamples", Time.deltaTime);
        if (numberOfSamples == 0) {
            // サンプル数が0だったら何もしない
            return;
        }

        // 必要数のオーディオデータを取得する
        for (int channel = 0; channel < channels; ++channel) {
            // A fresh array sized to the request is made every frame; for example, a request of
            // 1024 gives one 1024-float array per channel.
            audioData[channel] = new float[numberOfSamples];
            // GetOutputData fills the whole buffer with the most recent output samples for the
            // given channel index.
            AudioListener.GetOutputData(audioData[channel], channel);
        }
        
        // オーディオデータをプラグインに渡す
        unityWrapper.Call("onUpdateAudioData", audioData[0], audioData[1]);
    }

    /// <summary>
    /// VeldaNixSDK Android実装へのプロキシオブジェクトを返します。
    /// </summary>
    private AndroidJavaObject unityWrapper {
        get {
            // Nothing is cached, so every read of the property resolves the shared UnityWrapper
            // instance again through JNI.
            AndroidJavaClass veldaNixUnityWrapperClass = new AndroidJavaClass("jp.nicovideo.android.sdk.bindings.unity.UnityWrapper");
            return veldaNixUnityWrapperClass.CallStatic<AndroidJavaObject>("getSharedInstance");
        }
    }
}
