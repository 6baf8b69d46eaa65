/*
 * Adapts the abstract camera API to a Java camera wrapper object that the SDK hands out; most
 * members forward to a Java getter or setter of matching name through JNI Call. Members the
 * Android side does not provide either log a warning and do nothing or return a fixed value.
 * Preview gravity crosses the bridge as an int, and the border color is read as one packed ARGB
 * int but written as four separate ints. VeldaNixImplementationAndroid creates the instance inside
 * its UI-thread initialization runnable.
 */
using UnityEngine;

internal class VeldaNixCameraAndroid : VeldaNixCamera {
    /// <summary>
    /// This is kept for the instance's lifetime and used by every forwarding member, so a null
    /// passed to the constructor surfaces as a NullReferenceException on first use rather than
    /// here.
    /// </summary>
    private AndroidJavaObject cameraObject;

    public VeldaNixCameraAndroid(AndroidJavaObject javaObject) {
        cameraObject = javaObject;
    }

    /// <summary>
    /// カメラの実行状態を返します。
    /// </summary>
    public override bool IsRunning {
        get {
            // JNI resolves the Java method by name and return type at each call, so a renamed Java
            // method is only detected at run time.
            return cameraObject.Call<bool>("isRunning");
        }
    }

    /// <summary>
    /// カメラを起動します。
    /// </summary>
    public override void StartSession() {
        // Only a warning is logged; the session lifecycle cannot be driven from the script side on
        // Android.
        Debug.LogWarning("Camera.StartSession is not supported for Android");
    }

    /// <summary>
    /// カメラを停止します。
    /// </summary>
    public override void StopSession() {
        Debug.LogWarning("Camera.StopSession is not supported for Android");
    }

    /// <summary>
    /// 録画状態を返します。
    /// </summary>
    public override bool IsRecording {
        get {
            // The warning is logged on every read, so polling this property each frame floods the
            // log.
            Debug.LogWarning("Camera.IsRecording always returns false on Android.");
            return false;
        }
    }

    /// <summary>
    /// 動画収録をサポートしているかどうかを返します。
    /// </summary>
    public override bool IsVideoRecordingSupported {
        get {
            return cameraObject.Call<bool>("isVideoRecordingSupported");
        }
    }

    /// <summary>
    /// フレームレートをセットします。
    /// </summary>
    public override int FramesPerSecond {
        get {
            return cameraObject.Call<int>("getFramesPerSecond");
        }
        set {
            cameraObject.Call("setFramesPerSecond", value);
        }
    }

    /// <summary>
    /// 音声取得をサポートしているかどうかを返します。
    /// </summary>
    public override bool IsAudioRecordingSupported {
        get {
            return cameraObject.Call<bool>("isAudioRecordingSupported");
        }
    }

    /// <summary>
    /// マイクのゲイン値をセットします。
    /// </summary>
    public override float MicrophoneGain {
        get {
            return cameraObject.Call<float>("getMicrophoneGain");
        }
        set {
            cameraObject.Call("setMicrophoneGain", value);
        }
    }

    /// <summary>
    /// マイクのミュート状態をセットします。（取得できません）
    /// </summary>
    public override bool IsMicrophoneMuted {
        get {
            // The mute state is not forwarded: the getter always reports false and the setter
            // discards its value.
            return false;
        }
        set {
        }
    }

    /// <summary>
    /// オーディオのみで収録するかどうかをセットします。
    /// </summary>
    public override bool IsAudioOnly {
        get {
            return cameraObject.Call<bool>("isAudioOnly");
        }
        set {
            cameraObject.Call("setAudioOnly", value);
        }
    }

    /// <summary>
    /// カメラプレビューの表示状態を返します。
    /// </summary>
    public override bool IsPreviewVisible {
        get {
            return cameraObject.Call<bool>("isPreviewVisible");
        }
        set {
            cameraObject.Call("setPreviewVisible", value);
        }
    }

    /// <summary>
    /// カメラプレビューの表示位置をセットします。
    /// </summary>
    public override VeldaNixCamera.PreviewGravity CameraPreviewGravity {
        get {
            // The int from the Java side is cast directly, so 0 to 3 map to TopLeft through
            // BottomRight.
            return (VeldaNixCamera.PreviewGravity) cameraObject.Call<int>("getPreviewGravity");
        }
        set {
            cameraObject.Call("setPreviewGravity", (int)value);
        }
    }

    /// <summary>
    /// カメラプレビューの余白をセットします。
    /// </summary>
    public override float PreviewMargin {
        get {
            return cameraObject.Call<float>("getPreviewMargin");
        }
        set {
            cameraObject.Call("setPreviewMargin", value);
        }
    }

    /// <summary>
    /// カメラプレビューの表示位置Xをセットします。
    /// </summary>
    public override float PreviewPositionX {
        get {
            return cameraObject.Call<float>("getPreviewPositionX");
        }
        set {
            cameraObject.Call("setPreviewPositionX", value);
        }
    }

    /// <summary>
    /// カメラプレビューの表示位置Yをセットします。
    /// </summary>
    public override float PreviewPositionY {
        get {
            return cameraObject.Call<float>("getPreviewPositionY");
        }
        set {
            cameraObject.Call("setPreviewPositionY", value);
        }
    }

    /// <summary>
    /// カメラプレビューの表示サイズWをセットします。
    /// </summary>
    public override float PreviewWidth {
        get {
            return cameraObject.Call<float>("getPreviewWidth");
        }
        set {
            cameraObject.Call("setPreviewWidth", value);
        }
    }

    /// <summary>
    /// カメラプレビューの表示サイズHをセットします。
    /// </summary>
    public override float PreviewHeight {
        get {
            return cameraObject.Call<float>("getPreviewHeight");
        }
        set {
            cameraObject.Call("setPreviewHeight", value);
        }
    }

    /// <summary>
    /// カメラプレビューヘの枠線の太さをセットします。
    /// </summary>
    public override float PreviewBorderWidth {
        get {
            return cameraObject.Call<float>("getPreviewBorderWidth");
        }
        set {
            cameraObject.Call("setPreviewBorderWidth", value);
        }
    }

    /// <summary>
    /// カメラプレビューヘの枠線の色をセットします。
    /// </summary>
    public override UnityEngine.Color PreviewBorderColor {
        get {
            // The packed value holds alpha in the top byte, then red, green and blue.
            int argb = cameraObject.Call<int>("getPreviewBorderColor");
            // Masking with 0xff undoes the sign extension of the arithmetic shift; for example
            // 0x80FF0000 gives a = 128, r = 255, g = 0, b = 0, which becomes Color(1, 0, 0, about
            // 0.502).
            int a = (argb >> 24) & 0xff;
            int r = (argb >> 16) & 0xff;
            int g = (argb >> 8) & 0xff;
            int b = argb & 0xff;
            return new Color(r/255.0f, g/255.0f, b/255.0f, a/255.0f);
        }
        set {
            // Components are sent in a, r, g, b order, scaled by 255 and truncated, so 0.5 becomes
            // 127 and reads back as about 0.498; values outside 0 to 1 are not clamped here.
            cameraObject.Call("setPreviewBorderColor",
                (int)(value.a * 255.0f),
                (int)(value.r * 255.0f),
                (int)(value.g * 255.0f),
                (int)(value.b * 255.0f)
            );
        }
    }

    /// <summary>
    /// プレビューのOpenGL ESのテクスチャをセットします。
    /// </summary>
    public override UnityEngine.Texture2D PreviewTextureId {
        set {
            // The texture is ignored on Android and only a warning is logged.
            Debug.LogWarning("Camera.PreviewTextureId is not supported for Android");
        }
    }

    /// <summary>
    /// カメラの認可状態を確認して、必要に応じて認可画面を表示します。
    /// </summary>
    public override bool CheckCameraRecordingPermission() {
        // This only reports whether video recording is supported; no permission prompt is shown
        // from this method.
        return IsVideoRecordingSupported;
    }
    
    /// <summary>
    /// マイクの認可状態を確認して、必要に応じて認可画面を表示します。
    /// </summary>
    public override bool CheckMicrophoneRecordingPermission() {
        // This only reports whether audio recording is supported; no permission prompt is shown
        // from this method.
        return IsAudioRecordingSupported;
    }
}
