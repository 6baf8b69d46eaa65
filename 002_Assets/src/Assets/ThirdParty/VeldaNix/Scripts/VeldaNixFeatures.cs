/*
 * ScriptableObject asset that holds SDK feature flags, limits and share-service credentials,
 * edited in the Inspector. VeldaNixImplementationAndroid loads it from Resources under the name
 * VeldaNixFeatures and passes the ToJSON result to native initialization. ToJSON writes each field
 * under a fixed key, sends enums as their int values and appends a FrameworkType string built from
 * the running Unity version.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// SDKの各機能の利用可否を設定するインスペクタです。
/// </summary>
public class VeldaNixFeatures : ScriptableObject {
    /// <summary>
    /// 各プラットフォームで利用できる実況の種類を表す列挙型です。
    /// </summary>
    public enum Services {
        /// <summary>
        /// ToJSON sends this as its int value; numbering starts at 1, so a zero value would name
        /// neither member.
        /// </summary>
        Nicolive = 1,    //!< ニコニコ生放送
        Nicovideo = 2    //!< ニコニコ動画
    }

    /// <summary>
    /// Selects how the Android side validates live support; ToJSON sends it as an int under the key
    /// LiveSupportValidationPolicy.
    /// </summary>
    public enum LiveSupportValidationPolicy {
        Default = 0,
        PermitProbables = 1
    }

    //! アカウントの新規登録ボタンをプログラム内に配置します。
    public bool ShouldShowAccountSignupButton = false;

    //! 補助音声入力を利用可能にします。
    public bool SupportsAuxiliaryAudioInput = false;

    //! 投稿時にダミーのコメントを生成するかどうかを設定します。
    public bool ShouldGenerateDummyCommentsForPublishing = false;

    //! Twitterへの共有を有効にします。
    public bool EnableShareTwitter = false;

    //! Facebookへの共有を有効にします。
    public bool EnableShareFacebook = false;

    //! YouTubeへの共有を有効にします。
    public bool EnableShareYouTube = false;

    //! 利用するサービスを選択します。
    public Services AvaiableServices = Services.Nicolive;
    
    //! SDKの起動時に他の音声アプリをミュートします(Android)。
    public bool ShouldInterruptOtherAudio = true;

    //! 現在のストレージの最低空き容量(byte)(Android)。
    public int StorageFreeSpaceLimit = 256 * 1024 * 1024;

    //! アップロードをアプリのバックグラウンド中も継続して行うか決めます。
    public bool EnableBackgroundUpload = true;

    //! 一時停止したアップロードを、サーバ等の通信に問題が解決した際に自動で再開します。
    public bool ShouldAutoResumeUploading = true;

    //! ライブコメントの表示上限数を設定します。
    public int MaxCapacityForLiveComments = 200;

    //! 投稿時にコメントの描画を行うか決めます。
    public bool EnableRenderingCommentsForPublish = true;

    //! 投稿時にカメラでの録画を許可するか決めます。
    public bool PermittedRecordingCameraForPublishing = true;

    //! ライブサポートの有効判定のモードを設定します(Android)。
    public LiveSupportValidationPolicy LiveSupportValidationPolicyForAndroid =
        LiveSupportValidationPolicy.Default;
    
    //! Twitterアプリケーションのclient_id
    public string TwitterClientId = string.Empty;

    //! Twitterアプリケーションのclient_secret
    public string TwitterClientSecret = string.Empty;

    //! Facebookアプリケーションのclient_id
    public string FacebookClientId = string.Empty;

    //! Facebookアプリケーションのclient_secret
    public string FacebookClientSecret = string.Empty;

    //! YouTube APIのclient_id
    public string YouTubeClientId = string.Empty;

    //! YouTube APIのclient_secret
    public string YouTubeClientSecret = string.Empty;

    /// ニコニコSDKの拡張機能の有効無効を表すフラグを、JSON形式に変換して返します。
    public string ToJSON() {
        // Dictionary.Add throws on a duplicate key, so each key below may be added only once.
        Dictionary<string, object> dic = new Dictionary<string, object>();
        // The JSON key string is what the native side reads, and it is independent of the C# field
        // name, so renaming the field does not change the key.
        dic.Add("AvailableServices", (int)AvaiableServices);
        dic.Add("ShouldShowAccountSignupButton", ShouldShowAccountSignupButton);
        dic.Add("SupportsAuxiliaryAudioInput", SupportsAuxiliaryAudioInput);
        dic.Add("ShouldInterruptOtherAudio", ShouldInterruptOtherAudio);
        // The value is an int byte count; the default 256 * 1024 * 1024 is 268,435,456, and
        // nothing above int.MaxValue (about 2 GiB) can be expressed.
        dic.Add("StorageFreeSpaceLimit", StorageFreeSpaceLimit);
        dic.Add("EnableBackgroundUpload", EnableBackgroundUpload);
        dic.Add("ShouldAutoResumeUploading", ShouldAutoResumeUploading);
        dic.Add("MaxCapacityForLiveComments", MaxCapacityForLiveComments);
        dic.Add("EnableRenderingCommentsForPublish", EnableRenderingCommentsForPublish);
        dic.Add("ShouldGenerateDummyCommentsForPublishing", ShouldGenerateDummyCommentsForPublishing);
        dic.Add("PermittedRecordingCameraForPublishing", PermittedRecordingCameraForPublishing);

        dic.Add("EnableShareTwitter", EnableShareTwitter);
        dic.Add("TwitterClientId", TwitterClientId);
        dic.Add("TwitterClientSecret", TwitterClientSecret);

        dic.Add("EnableShareFacebook", EnableShareFacebook);
        dic.Add("FacebookClientId", FacebookClientId);
        dic.Add("FacebookClientSecret", FacebookClientSecret);

        dic.Add("EnableShareYouTube", EnableShareYouTube);
        dic.Add("YouTubeClientId", YouTubeClientId);
        dic.Add("YouTubeClientSecret", YouTubeClientSecret);

        // An Android-specific field is written under the generic key LiveSupportValidationPolicy.
        dic.Add("LiveSupportValidationPolicy", (int)LiveSupportValidationPolicyForAndroid);

        // Application.unityVersion is appended with no separator, giving "unity" followed directly
        // by the version string.
        dic.Add("FrameworkType", "unity" + Application.unityVersion);
        
        // MiniJSON writes the bools, ints and strings in the dictionary as JSON literals inside a
        // single object.
        var json = VeldaNixMiniJSON.Json.Serialize(dic);

        return json;
    }
}
