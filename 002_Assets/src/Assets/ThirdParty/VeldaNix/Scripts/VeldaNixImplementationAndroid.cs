/*
 * Android back end of VeldaNix.Implementation that forwards nearly every call through JNI to the
 * shared UnityWrapper Java instance. The constructor collects the feature JSON, audio format and
 * screen size, then posts SDK initialization and camera-wrapper creation to the Android UI thread,
 * so Camera stays null until that runnable has run. The show methods it supports also post their
 * work to the UI thread and return true at once, without waiting for the Java result. Publisher is
 * set by ReadyForPublishing and cleared by FinishPublishing, while unsupported features log a
 * warning and return false or do nothing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// VeldaNixSDKのAndroid実装です。
/// 本クラスのメソッドの入力および本クラスのメソッドからの応答はスクリプトに準じ、
/// 実際にAndroid OSで動作しているのはネイティブ拡張です。
/// </summary>
public class VeldaNixImplementationAndroid : VeldaNix.Implementation {

    /// カメラのネイティブ実装
    private VeldaNixCameraAndroid camera;

    /// 生放送配信機能
    VeldaNixPublisherAndroid publisher;

    /// VeldaNixSDKの使用を初期化します。
    public VeldaNixImplementationAndroid(string clientId, string clientSecret, VeldaNix.ConfigurationMode configurationMode) {
        // Resources.Load returns null when no asset with this name is found under a Resources
        // folder; an asset of a different type makes this explicit cast throw.
        var features = (VeldaNixFeatures) Resources.Load("VeldaNixFeatures");
        string featuresJSON = null;
        // The Unity object truth test is false for a missing asset, in which case null is passed
        // to the native init as the features JSON.
        if (features) {
            featuresJSON = features.ToJSON();
        }

        int sampleRate = AudioSettings.outputSampleRate;
        // This uses the same mono-or-two rule as VeldaNixAudioAndroid, so the native side is told
        // the channel count that the audio component later delivers.
        int channelCount = (AudioSettings.speakerMode == AudioSpeakerMode.Mono) ?
                           1 : 2;

        // The runnable executes asynchronously on the Android UI thread, so the constructor
        // returns before the SDK is initialized or the camera exists.
        RunOnUIThread(() => {
            Debug.Log("@ init veldanixsdk");
            AndroidJavaObject mode = null;
            // Any other enum value leaves mode null, and null is then passed to initVeldaNixSdk.
            switch (configurationMode) {
                case VeldaNix.ConfigurationMode.Debug: {
                    // In JNI class names, the dollar sign separates a nested Java class from its
                    // outer class.
                    AndroidJavaClass veldanixModeClass = new AndroidJavaClass("jp.nicovideo.android.sdk.VeldaNix$ConfigurationMode");
                    mode = veldanixModeClass.GetStatic<AndroidJavaObject>("Debug");
                    break;
                }
                case VeldaNix.ConfigurationMode.Release: {
                    AndroidJavaClass veldanixModeClass = new AndroidJavaClass("jp.nicovideo.android.sdk.VeldaNix$ConfigurationMode");
                    mode = veldanixModeClass.GetStatic<AndroidJavaObject>("Release");
                    break;
                }
            }
            // This fixed string is what initVeldaNixSdk receives as the Unity version; the real
            // version reaches the native side only inside the features JSON, under FrameworkType.
            string unityVersion = "5.0";
            
			Debug.Log("@ VeldaNixImplementationAndroid -1");
			Debug.Log ("@ clientID:" + clientId);
			// Only whether a secret is present is logged, and for the JSON only its length.
			Debug.Log ("@ clientSecret:" + (string.IsNullOrEmpty(clientSecret) ? "(empty)" : "****"));
			Debug.Log ("@ mode:" + mode);
			Debug.Log ("@ JSON:" + (featuresJSON != null ? "(" + featuresJSON.Length + " chars)" : "null"));
			Debug.Log ("@ unityVersion:" + unityVersion);

			Debug.Log ("@ ScreenWidth:" + Screen.width);
			Debug.Log ("@ ScreenHeight:" + Screen.height);
			Debug.Log ("@ SampleRate:" + sampleRate);
			Debug.Log ("@ ChannelCount:" + channelCount);
            
			// The argument order and types must match the Java method signature, because JNI
			// chooses the method from the runtime types of these arguments.
			this.unityWrapper.Call("initVeldaNixSdk", this.currentActivity, clientId, clientSecret,
                                   mode, featuresJSON, unityVersion,
                                   Screen.width, Screen.height, sampleRate, channelCount);
            
            var cameraObject = this.unityWrapper.Call<AndroidJavaObject>("getCameraWrapper");
            // This is the only place camera is assigned.
            this.camera = new VeldaNixCameraAndroid(cameraObject);
			Debug.Log ("@ finish init");
        });
    }

    public override VeldaNixCamera Camera {
        get {
            // This returns null until the initialization runnable posted by the constructor has
            // completed.
            return this.camera;
        }
    }

    public override VeldaNixPublisher Publisher {
        get {
            // This is null before a successful ReadyForPublishing and again after
            // FinishPublishing.
            return this.publisher;
        }
    }
    

    /// <summary>
    /// 動画投稿画面を表示します。
    /// </summary>
    public override bool ShowUploadView(VeldaNix.VideoCategory category,
                                        string title,
                                        string description,
                                        List<string> editableTags,
                                        List<string> uneditableTags) {
        // False is returned so that callers can tell the upload view was not shown.
        Debug.LogWarning("UploadView is not supported for Android");
        return false;
    }

    /// <summary>
    /// 配信画面を表示します。
    /// </summary>
    public override bool ShowPublishView(string title, string description, List<string> uneditableTags) {
        // Building the JSON and the Java call both happen later on the UI thread; the boolean
        // returned by Java is discarded, and true is returned before the view opens.
        RunOnUIThread(() => {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("title", title);
            dic.Add("description", description);
            Debug.Log ("@desc: " + description);
            // Null tags are replaced with an empty list, so the JSON always carries an array under
            // uneditableTags.
            if (uneditableTags != null) {
                dic.Add("uneditableTags", uneditableTags);
            } else {
                dic.Add("uneditableTags", new List<string>());
            }
            string json = VeldaNixMiniJSON.Json.Serialize(dic);
            this.unityWrapper.Call<bool>("showPublishView", json);
        });
        return true;
    }

    /// <summary>
    /// サポートポータル画面を表示します。
    /// </summary>
    public override bool ShowPortalView(List<string> pickupContents = null, string title = "", string description = "", List<string> uneditableTags = null) {
        Debug.LogWarning("PortalView is not supported for Android");
        return false;
    }

    public override bool ShowPublishMenu() {
        RunOnUIThread(() => {
            // As with ShowPublishView, the Java result is dropped and the method's true only means
            // the call was queued.
            this.unityWrapper.Call<bool>("showPublishMenu");
        });

        return true;
    }
    
    /// <summary>
    /// SDKを現在のプラットフォームで利用可能かどうか返します。
    /// </summary>
    public new static bool CanBeEnabled() {
        // This is static and does a new class lookup on every call, so it can be used before any
        // instance exists.
        AndroidJavaClass veldanixClass = new AndroidJavaClass("jp.nicovideo.android.sdk.VeldaNix");
        return veldanixClass.CallStatic<bool>("isEnabled");
    }

    /// <summary>
    /// ニコニコSDKのバージョン名を返します。
    /// </summary>
    public override string Version {
        get {
            return this.unityWrapper.Call<string>("getVersion");
        }
    }

    /// <summary>
    /// SDKを現在のプラットフォームで利用可能かどうか返します。
    /// </summary>
    public override bool IsEnabled {
        get {
            // The value is queried from Java on every read rather than cached.
            return CanBeEnabled();
        }
    }
    
    /// <summary>
    /// SDK表示状態を返します。
    /// </summary>
    public override bool IsViewVisible {
        get {
            return this.unityWrapper.Call<bool>("isViewVisible");
        }
    }

    /// <summary>
    /// SDK子Activity表示状態を返します。
    /// </summary>
    public override bool IsChildViewVisible {
        get {
            return this.unityWrapper.Call<bool>("isChildViewVisible");
        }
    }


    /// <summary>
    /// ゲームプレイの録画を開始します。(現在未サポート)
    /// </summary>
    public override void StartRecording() {
        Debug.LogWarning("Recording is not supported for Android");
    }

    /// <summary>
    /// ゲームプレイの録画を停止します。(現在未サポート)
    /// </summary>
    public override void StopRecording() {
        Debug.LogWarning("Recording is not supported for Android");
    }
    
    /// <summary>
    /// ゲームプレイの録画を一時停止します。(現在未サポート)
    /// </summary>
    public override void PauseRecording() {
        Debug.LogWarning("Recording is not supported for Android");
    }

    /// <summary>
    /// ゲームプレイの録画を再開します。(現在未サポート)
    /// </summary>
    public override void ResumeRecording() {
        Debug.LogWarning("Recording is not supported for Android");
    }

    /// <summary>
    /// 収録時のフレームレートを取得・設定します。
    /// </summary>
    public override int FramesPerSecond {
        get {
            return unityWrapper.Call<int>("getFramesPerSecond");
        }
        set {
            unityWrapper.Call("setFramesPerSecond", value);
        }
    }

    /// <summary>
    /// ログインのためのユーザ認証を開始します。
    /// </summary>
    public override void Authenticate() {
        unityWrapper.Call("authenticate");
    }
    
    /// <summary> 
    /// ニコニコSDKを終了します。
    /// </summary>
    public override void DestroySession() {
        unityWrapper.Call("destroySession");
    }

    /// <summary>
    /// SDKで認証を実施した現在のユーザ情報を返します。
    /// </summary>
    public override VeldaNix.User CurrentUser {
        get {
            string user = unityWrapper.Call<string>("getCurrentUser");
            // A null or empty string yields null, and so does JSON whose top level is not an
            // object.
            if (user != null && user.Length > 0) {
                var userData = VeldaNixMiniJSON.Json.Deserialize(user) as Dictionary<string, object>;
                if (userData != null) {
                    VeldaNix.User result = new VeldaNix.User(userData);
                    return result;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// 配信の準備状態に遷移します。
    /// </summary>
    public override void ReadyForPublishing(VeldaNixPublisher.Program program) {
        // When the wrapper returns null, publisher keeps whatever value it had before.
        var pw = unityWrapper.Call<AndroidJavaObject>("getPublishWrapper");
        if (pw != null) {
            this.publisher = new VeldaNixPublisherAndroid(program, pw);
        }
    }

    /// <summary>
    /// 配信番組の統計情報を更新します。
    /// </summary>
    public override void UpdateProgramStatistics(VeldaNixPublisher.Program.Statistics statistics) {
        // ReadyForPublishing must have produced a publisher first; otherwise this dereferences
        // null and throws.
        this.publisher.PublishProgram.ProgramStatistics = statistics;
    }

    /// <summary>
    /// 配信を終了します。
    /// </summary>
    public override void FinishPublishing() {
        // Only the C# reference is dropped; no call is made to the Java side here.
        this.publisher = null;
    }

    /// <summary>
    /// SDKでOpenGLの描画完了を通知するためのメソッドです。
    /// </summary>
    public override void OnEndDraw() {
        // The getter runs twice here, each time with a fresh class lookup, and the null check
        // skips the call while the shared instance is not available.
        if (unityWrapper != null) {
            unityWrapper.Call("onEndDraw");
        }
    }

    /// <summary>
    /// Pause状態遷移通知メソッドです。
    /// </summary>
    public override void OnPause() {
        if (unityWrapper != null) {
            unityWrapper.Call("onPause");
        }
    }

    /// <summary>
    /// Resume状態遷移通知メソッドです。
    /// </summary>
    public override void OnResume() {
        if (unityWrapper != null) {
            unityWrapper.Call("onResume");
        }
    }

    /// <summary>
    /// ゲーム画面の表示サイズの変更を通知します。
    /// </summary>
    public override void OnScreenSizeChange(int width, int height) {
        if (unityWrapper != null) {
            unityWrapper.Call("onScreenSizeChange", width, height);
        }
    }

    /// <summary>
    /// 現在のAndroid Activityを返します。
    /// </summary>
    private AndroidJavaObject currentActivity {
        get {
            // UnityPlayer.currentActivity is the static field in which Unity's Android player
            // exposes its host Activity.
            var js = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            return js.GetStatic<AndroidJavaObject>("currentActivity");
        }
    }

    /// <summary>
    /// AndroidJavaClassからVeldaNixSDK AndroidのUnity用インタフェースクラスを返します。
    /// </summary>
    private AndroidJavaObject unityWrapper {
        get {
            var s = new AndroidJavaClass("jp.nicovideo.android.sdk.bindings.unity.UnityWrapper");
            return s.CallStatic<AndroidJavaObject>("getSharedInstance");
        }
    }

    /// <summary>
    /// UIThreadでAndroidJavaRunnableを動かします。
    /// </summary>
    private void RunOnUIThread(Action runnable) {
        // The Action is wrapped as a Java Runnable and queued with Activity.runOnUiThread; when
        // the caller is already on the UI thread, Android runs it immediately.
        this.currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(runnable));
    }
}
