// Stand-in for the Java half of the niconico SDK (jp.nicovideo.android.sdk: VeldaNix, the Unity wrapper and its
// camera and publish wrappers) that the VeldaNix plugin reaches through Unity's bridge. A plain stand-in of a
// device: no login, no network, no camera. The wrappers keep their state; the publish view sets up a program at
// once from the title, description and tags it was given; times come from the frame clock. The publish menu stays
// open until the host presses one of its buttons ("stop", "close"); a program going on air, pausing and stopping is
// logged. Answers go to the GameObject "VeldaNix" by SendMessage, at once, as UnitySendMessage does on the device.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace NativeAndroid
{
    [JavaClass("jp.nicovideo.android.sdk.VeldaNix")]
    public class NicoSdk
    {
        public static bool isEnabled() { return true; }
    }

    [JavaClass("jp.nicovideo.android.sdk.VeldaNix$ConfigurationMode")]
    public class NicoConfigurationMode
    {
        public static readonly NicoConfigurationMode Debug = new NicoConfigurationMode("Debug");
        public static readonly NicoConfigurationMode Release = new NicoConfigurationMode("Release");

        readonly string name;

        NicoConfigurationMode(string name) { this.name = name; }

        public override string ToString() { return name; }
    }

    [JavaClass("jp.nicovideo.android.sdk.bindings.unity.UnityWrapper")]
    public class UnityWrapper
    {
        static readonly UnityWrapper s_instance = new UnityWrapper();

        CameraWrapper camera = new CameraWrapper();
        PublishWrapper publisher;
        int sampleRate;
        int programCount;
        int framesPerSecond = 30;
        bool viewVisible;

        /// <summary>Audio samples handed over while publishing, for the host's and tests' eyes.</summary>
        public int SamplesReceived { get; private set; }

        public static UnityWrapper getSharedInstance() { return s_instance; }

        /// <summary>The SDK starts afresh for the app.</summary>
        public void initVeldaNixSdk(Activity activity, string clientId, string clientSecret, NicoConfigurationMode mode, string featuresJson,
            string unityVersion, int screenWidth, int screenHeight, int sampleRate, int channels)
        {
            this.sampleRate = sampleRate;
            camera = new CameraWrapper();
            publisher = null;
            viewVisible = false;
            SamplesReceived = 0;
        }

        public CameraWrapper getCameraWrapper() { return camera; }

        /// <summary>The program's publisher once the publish view has set one up.</summary>
        public PublishWrapper getPublishWrapper() { return publisher; }

        public string getVersion() { return "stand-in"; }

        public bool isViewVisible() { return viewVisible; }

        public bool isChildViewVisible() { return false; }

        public int getFramesPerSecond() { return framesPerSecond; }

        public void setFramesPerSecond(int fps) { framesPerSecond = fps; }

        /// <summary>No niconico account can be reached here: the login fails.</summary>
        public void authenticate()
        {
            Send("VeldaNixDidFailWithError", JsonSerializer.Serialize(new { domain = "jp.nicovideo.android.sdk", code = "NotConnected", description = "no network", reason = "" }));
        }

        public void destroySession() { }

        public string getCurrentUser() { return ""; }

        /// <summary>The view opens, the program is set up from what it was given, the view closes and the program is ready.</summary>
        public bool showPublishView(string json)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                var given = doc.RootElement;
                var now = System.DateTimeOffset.Now.ToUnixTimeMilliseconds();
                var id = "lv" + (++programCount);
                var program = new Dictionary<string, object>
                {
                    { "program_id", id },
                    { "title", given.GetProperty("title").GetString() },
                    { "program_description", given.GetProperty("description").GetString() },
                    { "thumbnail_url", "" },
                    { "statistics", new { watch_count = 0, comment_count = 0, timeshift_reservation_count = 0 } },
                    { "community", new { community_id = "co0", name = "", thumbnail_url = "" } },
                    { "begin_date", now },
                    { "end_date", now + (long)PublishWrapper.ProgramSeconds * 1000 },
                    { "remaining_time", (long)PublishWrapper.ProgramSeconds },
                    { "permitted_audience", 3 },
                    { "is_timeshift_enabled", false },
                    { "tags", given.GetProperty("uneditableTags").EnumerateArray().Select(t => t.GetString()).ToList() },
                    { "is_kaodashi", false },
                    { "user", new { user_id = "", nickname = "", thumbnail_url = "", thumbnail_small_url = "", premium = false } },
                };
                ShowView();
                HideView();
                publisher = new PublishWrapper(id, given.GetProperty("title").GetString());
                Send("VeldaNixReadyForPublishing", JsonSerializer.Serialize(program));
            }
            return true;
        }

        /// <summary>The stop/pause menu of the program on air stays open.</summary>
        public bool showPublishMenu()
        {
            if (publisher == null || !publisher.isPublishing()) { return false; }
            ShowView();
            return true;
        }

        /// <summary>The buttons of the SDK's open view, none while it is closed ("stop" only while a program is on air).</summary>
        public IEnumerable<string> ViewButtons
        {
            get
            {
                if (!viewVisible) { return new string[0]; }
                return publisher != null && publisher.isPublishing() ? new[] { "stop", "close" } : new[] { "close" };
            }
        }

        /// <summary>The user presses a button of the open view (the host's hand): "stop" ends the program on air; the view closes.</summary>
        public void TapView(string caption)
        {
            if (caption == "stop") { publisher.stopPublishing(); }
            HideView();
        }

        void ShowView()
        {
            viewVisible = true;
            Send("VeldaNixWillShowView");
            Send("VeldaNixDidShowView");
        }

        void HideView()
        {
            viewVisible = false;
            Send("VeldaNixWillHideView");
            Send("VeldaNixDidHideView");
        }

        public void onEndDraw() { }

        /// <summary>The app goes to the background: a program on air pauses.</summary>
        public void onPause() { if (publisher != null && publisher.isPublishing()) { publisher.pausePublishing(); } }

        public void onResume() { }

        public void onScreenSizeChange(int width, int height) { }

        /// <summary>The samples of game audio the broadcast needs for this frame (none unless on air).</summary>
        public int getNumberOfRequiredAudioSamples(float deltaTime)
        {
            return publisher != null && publisher.isPublishing() && !publisher.isPaused() ? Mathf.RoundToInt(sampleRate * deltaTime) : 0;
        }

        public void onUpdateAudioData(float[] left, float[] right) { SamplesReceived += left.Length; }

        internal static void Send(string callback, string json = null)
        {
            var target = GameObject.Find("VeldaNix");
            if (target != null) { target.SendMessage(callback, json, SendMessageOptions.DontRequireReceiver); }
        }
    }

    public class CameraWrapper
    {
        int framesPerSecond = 30;
        float microphoneGain = 1f;
        bool audioOnly;
        bool previewVisible;
        int previewGravity;
        float previewMargin;
        float previewPositionX;
        float previewPositionY;
        float previewWidth;
        float previewHeight;
        float previewBorderWidth;
        int previewBorderColor = unchecked((int)0xFFFFFFFF);

        /// <summary>No camera: a session never runs.</summary>
        public bool isRunning() { return false; }

        public bool isVideoRecordingSupported() { return false; }

        public bool isAudioRecordingSupported() { return false; }

        public int getFramesPerSecond() { return framesPerSecond; }
        public void setFramesPerSecond(int value) { framesPerSecond = value; }
        public float getMicrophoneGain() { return microphoneGain; }
        public void setMicrophoneGain(float value) { microphoneGain = value; }
        public bool isAudioOnly() { return audioOnly; }
        public void setAudioOnly(bool value) { audioOnly = value; }
        public bool isPreviewVisible() { return previewVisible; }
        public void setPreviewVisible(bool value) { previewVisible = value; }
        public int getPreviewGravity() { return previewGravity; }
        public void setPreviewGravity(int value) { previewGravity = value; }
        public float getPreviewMargin() { return previewMargin; }
        public void setPreviewMargin(float value) { previewMargin = value; }
        public float getPreviewPositionX() { return previewPositionX; }
        public void setPreviewPositionX(float value) { previewPositionX = value; }
        public float getPreviewPositionY() { return previewPositionY; }
        public void setPreviewPositionY(float value) { previewPositionY = value; }
        public float getPreviewWidth() { return previewWidth; }
        public void setPreviewWidth(float value) { previewWidth = value; }
        public float getPreviewHeight() { return previewHeight; }
        public void setPreviewHeight(float value) { previewHeight = value; }
        public float getPreviewBorderWidth() { return previewBorderWidth; }
        public void setPreviewBorderWidth(float value) { previewBorderWidth = value; }

        /// <summary>ARGB, 8 bits each.</summary>
        public int getPreviewBorderColor() { return previewBorderColor; }

        public void setPreviewBorderColor(int a, int r, int g, int b) { previewBorderColor = (a << 24) | (r << 16) | (g << 8) | b; }
    }

    public class PublishWrapper
    {
        /// <summary>The length of a program.</summary>
        public const float ProgramSeconds = 1800f;

        readonly string programId;
        readonly string title;

        bool publishing;
        bool paused;
        float startTime;
        int quality = 2;
        int cameraMode;
        float microphoneGain = 1f;
        float liveAudioVolume = 1f;
        bool commentVisible = true;
        CommentStageRect commentStage = new CommentStageRect();

        public PublishWrapper(string programId, string title)
        {
            this.programId = programId;
            this.title = title;
        }

        /// <summary>The composition layout last set (enable, pattern, texture, animation, flipY), for the host's and tests' eyes.</summary>
        public object[] VideoCompositionLayout { get; private set; }

        public bool isPublishing() { return publishing; }
        public bool isPaused() { return paused; }
        public int getQuality() { return quality; }
        public void setQuality(int value) { quality = value; }
        public int getCameraMode() { return cameraMode; }
        public void setCameraMode(int value) { cameraMode = value; }
        public float getMicrophoneGain() { return microphoneGain; }
        public void setMicrophoneGain(float value) { microphoneGain = value; }
        public float getLiveAudioVolume() { return liveAudioVolume; }
        public void setLiveAudioVolume(float value) { liveAudioVolume = value; }
        public bool isCommentVisible() { return commentVisible; }
        public void setCommentVisible(bool value) { commentVisible = value; }

        public float getElapsedTime() { return publishing ? Time.unscaledTime - startTime : 0f; }

        public float getRemainingTime() { return ProgramSeconds - getElapsedTime(); }

        /// <summary>Nobody watches a stand-in: no comments.</summary>
        public string getLatestComments() { return "[]"; }

        public CommentStageRect getCommentStageRect() { return commentStage; }

        public void setCommentStageRect(int left, int top, int width, int height) { commentStage = new CommentStageRect { left = left, top = top, right = left + width, bottom = top + height }; }

        public bool startPublishing()
        {
            if (!publishing) { startTime = Time.unscaledTime; }
            publishing = true;
            paused = false;
            Log("on air");
            UnityWrapper.Send("VeldaNixDidStartPublishing");
            return true;
        }

        public bool stopPublishing()
        {
            publishing = false;
            paused = false;
            Log("stopped");
            UnityWrapper.Send("VeldaNixDidFinishPublishing");
            return true;
        }

        public bool pausePublishing()
        {
            paused = true;
            Log("paused");
            UnityWrapper.Send("VeldaNixDidPausePublishing");
            return true;
        }

        public bool restartPublishing() { return startPublishing(); }

        void Log(string state) { Debug.Log("niconico program " + programId + " \"" + title + "\": " + state); }

        public void postBroadcasterComment(string comment) { UnityWrapper.Send("VeldaNixPublisherDidPostBroadcasterComment", ""); }

        public void setVideoCompositionLayout(bool enable, int pattern, int textureId, bool animation, bool flipY)
        {
            VideoCompositionLayout = new object[] { enable, pattern, textureId, animation, flipY };
        }
    }

    /// <summary>android.graphics.Rect.</summary>
    public class CommentStageRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public int width() { return right - left; }

        public int height() { return bottom - top; }
    }
}
