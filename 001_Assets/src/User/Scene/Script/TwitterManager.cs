/*
 * Captures the current screen into a texture and shares it, with text, through an Android send
 * intent aimed at the Twitter app's package. CaptureScreenShot starts a coroutine that replaces
 * m_ScreenShot and then raises the flag exposed by IsFinishedCaptureScreen, so callers should wait
 * for that flag before calling PostWithAuthCheck. PostWithAuthCheck writes the texture as a PNG to
 * the temporary cache and passes the file path to ActionSend. Awake publishes the component
 * through the static instance property, and the Android and iOS auth callbacks forward a
 * successful result to OnAuth.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;

public class TwitterManager : MonoBehaviour
{
    /// <summary>
    /// ツイート内容
    /// </summary>
    string m_PostText;
    bool m_IsInProgress;
    /// <summary>
    /// Last captured frame; this component creates it and destroys it before the next capture.
    /// </summary>
    Texture2D m_ScreenShot;
    /// <summary>
    /// Stays false from the start of a capture until the coroutine has filled and applied the
    /// texture.
    /// </summary>
    bool m_IsCapturedScreen = false;
    static TwitterManager m_instance = null;

    public bool IsFinishedCaptureScreen
    {
        get
        {
            return m_IsCapturedScreen;
        }
    }

    public void CaptureScreenShot()
    {
        // Reset before the coroutine starts so a caller polling IsFinishedCaptureScreen does not
        // see the previous capture's true.
        m_IsCapturedScreen = false;
        StartCoroutine(CaptureScreenCoroutine());
    }

    public IEnumerator CaptureScreenCoroutine()
    {
        // Destroys the earlier texture first, because Unity textures are not freed by dropping the
        // reference.
        RemoveScreenShot();
        // ReadPixels copies from the current render target, so waiting for end of frame makes it
        // read a fully rendered frame.
        yield return new WaitForEndOfFrame();
        m_ScreenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
        m_ScreenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        // Apply commits the pixels read by ReadPixels into the texture.
        m_ScreenShot.Apply();

        m_IsCapturedScreen = true;
    }

    private void RemoveScreenShot()
    {
        if (m_ScreenShot == null)
        {
            return;
        }

        Destroy(m_ScreenShot);
        m_ScreenShot = null;
    }

    /// <summary>
    /// If there is no screenshot or the write fails, textureUrl stays null and ActionSend shares
    /// the text alone.
    /// </summary>
    void TwitterWithImage(string text)
    {
        string textureUrl = null;
        // スクリーンショットを保存する
        if (m_ScreenShot != null)
        {
            byte[] bytes = m_ScreenShot.EncodeToPNG();
            // A fixed file name, so each post overwrites the PNG from the previous one.
            textureUrl = Application.temporaryCachePath + "/image.png";
            try
            {
                File.WriteAllBytes(textureUrl, bytes);
            }
            catch (IOException)
            {
                textureUrl = null;
            }
        }

        string packageName = "com.twitter.android";

        ActionSend(text, textureUrl, packageName);
    }

    /// <summary>
    /// Builds an ACTION_SEND intent limited to the given package, adds the text and, when a path is
    /// given, a file URI stream, then starts it through a chooser.
    /// </summary>
    void ActionSend(string text, string textureUrl, string packageName)
    {
        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject currActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
        using (AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent"))
        {
            intent.Call<AndroidJavaObject>("setPackage", packageName);
            intent.Call<AndroidJavaObject>("setAction", "android.intent.action.SEND");
            // The MIME type is image/png even when no image stream is attached.
            intent.Call<AndroidJavaObject>("setType", "image/png");
            intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TEXT", text);
            // Both null and empty paths skip the stream extra.
            if (!String.IsNullOrEmpty(textureUrl))
            {
                AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
                AndroidJavaObject file = new AndroidJavaObject("java.io.File", textureUrl);
                intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.STREAM", uriClass.CallStatic<AndroidJavaObject>("fromFile", file));
            }
            // createChooser is a static Intent method, here called through the intent object; the
            // resulting chooser intent is what the activity starts.
            currActivity.Call("startActivity", intent.CallStatic<AndroidJavaObject>("createChooser", intent, "Select application"));
            intent.Dispose();
        }
    }

    // Singleton
    public static TwitterManager instance
    {
        get
        {
            return m_instance;
        }
    }

    /// <summary>
    /// Each Awake overwrites the static reference, so the last awakened instance is the one
    /// returned by instance.
    /// </summary>
    void Awake()
    {
        m_instance = this;
        m_ScreenShot = null;
    }

    public void PostWithAuthCheck(string text)
    {
        TwitterWithImage(text);
    }

    // 開始時
    void Start()
    {
    }

    // 描画更新前
    void Update()
    {
    }

    // iOS用
    void OnPostingCompleteAction(TWResult result)
    {
        if (result.IsSucceeded)
        {
        }
    }

    // iOS用
    void OnAuthCompleteAction(TWResult result)
    {
        if (result.IsSucceeded)
        {
            OnAuth();
        }
    }

    // Android用
    void OnTwitterInitedAction(TWResult result)
    {
        // On Android the init callback's result is not checked; the auth state comes from
        // AndroidTwitterManager instead.
        if (SA_Singleton<AndroidTwitterManager>.instance.IsAuthed)
        {
            OnAuth();
        }
    }

    // 認証完了
    void OnAuth()
    {
    }

    void HandleOnTwitterPostResult(ISN_Result res)
    {
        if (res.IsSucceeded)
        {
        }
    }
}
