/// カメラオブジェクトの実装クラスです。スクリプトのように処理されますが、
/// 実際にはさまざまなオーバーレイとカメラから得られる画像などを合成して、ネイティブ側でビデオを生成しています。
public abstract class VeldaNixCamera {

    /// カメラの映像プレビューの位置を制御するのに使う列挙型です。
    public enum PreviewGravity {
        /// <summary>
        /// These numbers are what crosses to the native side: VeldaNixCameraAndroid sends
        /// (int)value to setPreviewGravity and casts the int from getPreviewGravity back, so
        /// renumbering a member changes which corner the native side uses.
        /// </summary>
        TopLeft = 0,
        /// <summary>
        /// An int from the native side outside 0 to 3 still casts to this enum without an
        /// exception, giving an unnamed value rather than one of these four.
        /// </summary>
        TopRight = 1,
        /// <summary>
        /// Value 2 anchors the preview to the lower left corner of the screen.
        /// </summary>
        BottomLeft = 2,
        /// <summary>
        /// Value 3 is the highest defined value and anchors to the lower right corner.
        /// </summary>
        BottomRight = 3
    }

    /// プレビュー位置を決める座標指定を、自動的にプレビュー表示位置に基づいて決定する値です。
    public const float PreviewPositionNegative = float.MinValue;

    /// カメラの実行状態を返します。
    public abstract bool IsRunning { get; }

    /// カメラを起動します。
    public abstract void StartSession();

    /// カメラを停止します。
    public abstract void StopSession();

    /// 録画状態を返します。
    public abstract bool IsRecording { get; }

    /// 動画収録をサポートしているかどうかを返します。
    public abstract bool IsVideoRecordingSupported { get; }

    /// フレームレートをセットします。
    public abstract int FramesPerSecond { get; set; }

    /// 音声取得をサポートしているかどうかを返します。
    public abstract bool IsAudioRecordingSupported { get; }

    /// マイクのゲイン値をセットします。
    public abstract float MicrophoneGain { get; set; }

    /// マイクのミュート状態をセットします。
    public abstract bool IsMicrophoneMuted { get; set; }

    /// オーディオのみで収録するかどうかをセットします。
    public abstract bool IsAudioOnly { get; set; }

    /// カメラプレビューの表示状態を返します。
    public abstract bool IsPreviewVisible { get; set; }

    /// カメラプレビューの表示位置を返します。
    public abstract PreviewGravity CameraPreviewGravity { get; set; }

    /// カメラプレビューの余白をセットします。
    public abstract float PreviewMargin { get; set; }

    /// カメラプレビューの表示位置Xをセットします。
    public abstract float PreviewPositionX { get; set; }

    /// カメラプレビューの表示位置Yをセットします。
    public abstract float PreviewPositionY { get; set; }

    /// カメラプレビューの表示サイズWをセットします。
    public abstract float PreviewWidth { get; set; }

    /// カメラプレビューの表示サイズHをセットします。
    public abstract float PreviewHeight { get; set; }

    /// カメラプレビューヘの枠線の太さをセットします。
    public abstract float PreviewBorderWidth { get; set; }

    /// カメラプレビューヘの枠線の色をセットします。
    public abstract UnityEngine.Color PreviewBorderColor { get; set; }

    /// プレビューのOpenGL ESのテクスチャをセットします。
    public abstract UnityEngine.Texture2D PreviewTextureId { set; }

    /// カメラの認可状態を確認して、必要に応じて認可画面を表示します。
    public abstract bool CheckCameraRecordingPermission();

    /// マイクの認可状態を確認して、必要に応じて認可画面を表示します。
    public abstract bool CheckMicrophoneRecordingPermission();
}
