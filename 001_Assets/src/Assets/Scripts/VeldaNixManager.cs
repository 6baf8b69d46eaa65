/*
 * Unity component that bridges the game to the VeldaNix shared instance for recording, uploading,
 * camera preview and live publishing. Start reads settings and resources and launches a coroutine
 * that waits for the camera and sizes its preview. It also subscribes handlers to the VeldaNix
 * events it uses, and OnDestroy removes the same handlers. The handlers mostly just set private
 * flags, which Update reads to show or hide the on-air object and to re-place the preview each
 * frame. Publish and the resume sequence are IAction sequences that open VeldaNix views, call the
 * publisher and wait on flags that the handlers set.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Priratix;

namespace Forest
{
	public class VeldaNixManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake, so it points to the most recently awakened instance and stays null until
		/// one awakes.
		/// </summary>
		static VeldaNixManager m_instance = null;
		public static VeldaNixManager instance {
			get {
				return m_instance;
			}
		}

		/// <summary>
		/// Static. Awake and Publish reset it and OnClosedView sets it; Publish waits on it to
		/// learn that the VeldaNix view has closed.
		/// </summary>
		static bool m_IsFinished;
		/// <summary>
		/// Holds the resume sequence built in OnApplicationPause; each qualifying resume replaces
		/// it.
		/// </summary>
		IAction exitProcess = null;

		public enum Gravity {
			TopLeft = 0,
			TopRight,
			BottomLeft,
			BottomRight,
		}

		void Awake()
		{
			m_instance = this;
			m_IsFinished = false;
			isRunningiOSCamera = false;
		}

		enum Menu {
			Main = 0,
			Auth,
			Camera,
			Record,
			Publish,
			PublishMore,
			Error,
		};
		Menu currentMenu;

		public Gravity menuGravity;
		/// <summary>
		/// Read once in Start and copied to VeldaNix, so later edits to this field are not passed
		/// on here.
		/// </summary>
		public int FramesPerSecond = 24;

		GameObject m_NicoOnLive = null;
		public GameObject NicoOnLive {
			get {
				return m_NicoOnLive;
			}
			set {
				m_NicoOnLive = value;
			}
		}

		[Header("Nicovideo DefaultParams")]
		public VeldaNix.VideoCategory VideoCategory = VeldaNix.VideoCategory.Game;
		public string VideoTitle = "【コメント推奨】プリンセスファランクス【スマホゲーム実況】";
		public string VideoDescription = "密集陣形で姫を守れ！　敵を迎え撃て！　新感覚スライドパズル×ディフェンスバトル！<br>http://www.developer.example/priphala<br>プリンセスファランクス -プリファラ-は、攻めてくる敵を迎え撃つディフェンスバトル。<br>操作は簡単！　３×３のエリアにいる仲間をスライドパズルの感覚で動かすだけ。<br>さあ、押し寄せる敵をやっつけていこう！ ";
		public List<string> EditableTags = new List<string>{"変更", "可能"};
		public List<string> UneditableTags = new List<string>{"ゲーム", "実況"};

		[Header("Nicolive DefaultParams")]
		public string ProgramTitle = "【コメント推奨】プリンセスファランクス【スマホゲーム実況】";
		public string ProgramDescription = "密集陣形で姫を守れ！　敵を迎え撃て！　新感覚スライドパズル×ディフェンスバトル！<br>http://www.developer.example/priphala<br>プリンセスファランクス -プリファラ-は、攻めてくる敵を迎え撃つディフェンスバトル。<br>操作は簡単！　３×３のエリアにいる仲間をスライドパズルの感覚で動かすだけ。<br>さあ、押し寄せる敵をやっつけていこう！ ";
		public List<string> ProgramTags = new List<string>{"ゲーム", "実況"};

		[Header("PortalView DefaultParams")]
		public List<string> PickupContents = new List<string>{"sm28625050"};

		VeldaNixFeatures currentFeatures;

		string broadcasterComment = string.Empty;
		Texture2D backgroundTexture;
		Color[] backgroundColors = new Color[]{ Color.red, Color.blue, Color.green, Color.yellow };
		int colorOffset = 0;

		/// <summary>
		/// Preview edge length is 14% of the shorter screen side, so a 1080x1920 screen gives 151.2
		/// pixels.
		/// </summary>
		float smallCameraSize;
		float bigCameraSize;

		float updateTime = 0.0f;
		/// <summary>
		/// Accumulates frame time so Update refreshes the on-air object about every 0.2 seconds
		/// instead of every frame.
		/// </summary>
		float updateOnLiveTime = 0.0f;

		string lastErrorMessage;

		// State
		VeldaNix.User currentUser;
		/// <summary>
		/// Each of these flags mirrors a VeldaNix event and is set by the matching handler below;
		/// the publishing ones drive Update, Publish and AppResumeProcess.
		/// </summary>
		bool isRecording;
		bool isRecordingPaused;
		bool isRecordingFinished;
		bool isUploading;
		float uploadProgress;
		bool isCameraRunning;
		bool readyForPublishing;
		bool isPublishing;
		bool isPublishingPaused;
		bool isRunningiOSCamera;

		/// <summary>
		/// smallCameraSize must be computed before the preview coroutine starts, because the
		/// coroutine applies it once the camera exists.
		/// </summary>
		void Start()
		{
			smallCameraSize = Math.Min(Screen.width, Screen.height) * 0.14f;
			bigCameraSize = Math.Min(Screen.width, Screen.height) * 0.9f;
			currentMenu = Menu.Main;
			currentFeatures = (VeldaNixFeatures)Resources.Load("VeldaNixFeatures");
			backgroundTexture = Resources.Load("nico_back") as Texture2D;
			currentUser = VeldaNix.SharedInstance.CurrentUser;
			VeldaNix.SharedInstance.FramesPerSecond = FramesPerSecond;
			// Started by name, so this string has to match the coroutine method's name.
			StartCoroutine("InitializeCameraPreview");

			// Each += here has a matching -= in OnDestroy; without it, the shared instance would
			// keep calling handlers on a destroyed component.
			VeldaNix.SharedInstance.FailedError += OnFailedError;

			VeldaNix.SharedInstance.WillOpenView += OnWillOpenView;
			VeldaNix.SharedInstance.OpenedView += OnOpenedView;
			VeldaNix.SharedInstance.WillCloseView += OnWillCloseView;
			VeldaNix.SharedInstance.ClosedView += OnClosedView;

			VeldaNix.SharedInstance.StartedRecording += OnStartedRecording;
			VeldaNix.SharedInstance.StoppedRecording += OnStoppedRecording;
			VeldaNix.SharedInstance.StartedUploading += OnStartedUploading;
			VeldaNix.SharedInstance.ProgressUploading += OnProgressUploading;
			VeldaNix.SharedInstance.FinishedUploading += OnFinishedUploading;

			VeldaNix.SharedInstance.CameraStartedSession += OnCameraStartedSession;
			VeldaNix.SharedInstance.CameraStoppedSession += OnCameraStoppedSession;

			VeldaNix.SharedInstance.ReadyForPublishing += OnReadyForPublishing;
			VeldaNix.SharedInstance.StartedPublishing += OnStartedPublishing;
			VeldaNix.SharedInstance.PausedPublishing += OnPausedPublishing;
			VeldaNix.SharedInstance.StoppedPublishing += OnStoppedPublishing;
			VeldaNix.SharedInstance.UpdateProgramStatistics += OnUpdateProgramStatistics;
			VeldaNix.SharedInstance.UpdatePublishTimes += OnUpdatePublishTimes;
			VeldaNix.SharedInstance.ReceivedCommentInPublishing += OnReceiveComment;
			VeldaNix.SharedInstance.ReceivedCommentWhileDisconnectedInPublishing += OnReceiveCommentWhileDisconnected;

			VeldaNix.SharedInstance.FinishedAuthentication += OnFinishedAuthentication;
		}

		/// <summary>
		/// Mirrors Start's subscriptions one for one, so add or remove handlers in both places
		/// together.
		/// </summary>
		void OnDestroy()
		{
			VeldaNix.SharedInstance.FailedError -= OnFailedError;

			VeldaNix.SharedInstance.WillOpenView -= OnWillOpenView;
			VeldaNix.SharedInstance.OpenedView -= OnOpenedView;
			VeldaNix.SharedInstance.WillCloseView -= OnWillCloseView;
			VeldaNix.SharedInstance.ClosedView -= OnClosedView;

			VeldaNix.SharedInstance.StartedRecording -= OnStartedRecording;
			VeldaNix.SharedInstance.StoppedRecording -= OnStoppedRecording;
			VeldaNix.SharedInstance.StartedUploading -= OnStartedUploading;
			VeldaNix.SharedInstance.ProgressUploading -= OnProgressUploading;
			VeldaNix.SharedInstance.FinishedUploading -= OnFinishedUploading;

			VeldaNix.SharedInstance.CameraStartedSession -= OnCameraStartedSession;
			VeldaNix.SharedInstance.CameraStoppedSession -= OnCameraStoppedSession;

			VeldaNix.SharedInstance.ReadyForPublishing -= OnReadyForPublishing;
			VeldaNix.SharedInstance.StartedPublishing -= OnStartedPublishing;
			VeldaNix.SharedInstance.PausedPublishing -= OnPausedPublishing;
			VeldaNix.SharedInstance.StoppedPublishing -= OnStoppedPublishing;
			VeldaNix.SharedInstance.UpdateProgramStatistics -= OnUpdateProgramStatistics;
			VeldaNix.SharedInstance.UpdatePublishTimes -= OnUpdatePublishTimes;
			VeldaNix.SharedInstance.ReceivedCommentInPublishing -= OnReceiveComment;
			VeldaNix.SharedInstance.ReceivedCommentWhileDisconnectedInPublishing -= OnReceiveCommentWhileDisconnected;

			VeldaNix.SharedInstance.FinishedAuthentication -= OnFinishedAuthentication;
		}

		void Update()
		{
			updateOnLiveTime += Time.deltaTime;
			// The check runs about five times a second, and the timer resets whether or not the
			// on-air object is set.
			if (updateOnLiveTime > 0.2f) {
				if (m_NicoOnLive != null) {
					// The on-air object is shown only while publishing runs unpaused, and it is
					// hidden whenever the camera preview is visible at the moment of the check.
					bool enable = (isPublishing && !isPublishingPaused) ? true : false;
					if (VeldaNix.SharedInstance.Camera != null && VeldaNix.SharedInstance.Camera.IsPreviewVisible) {
						enable = false;
					}

					m_NicoOnLive.SetActive(enable);
				}

				updateOnLiveTime = 0.0f;
			}

			// Re-placed every frame: centred horizontally and set at the bottom, less the viewport
			// gap and the border. For height 1920, GUI rect height 0.9, a 151.2 preview and a
			// border of 2, canvasYOffset is 1920*0.1/2 = 96, so Y is 1920-151.2-96-2 = 1670.8.
			if (VeldaNix.SharedInstance.Camera != null) {
				float canvasYOffset = 0.0f;
				Rect r = GlobalView.Instance.GUICamera.rect;
				// A full-height GUI viewport leaves the offset at zero; a shorter one adds half of
				// the spare height.
				if( r.height < 1.0f ) {
					canvasYOffset = Screen.height * (1.0f-GlobalView.Instance.GUICamera.rect.height) / 2.0f;
				}
				// 画面下部に配置
				float maxViewWidth = VeldaNix.SharedInstance.Camera.PreviewWidth;
				float offset = Screen.height - maxViewWidth - canvasYOffset - VeldaNix.SharedInstance.Camera.PreviewBorderWidth;
				VeldaNix.SharedInstance.Camera.PreviewPositionX = (Screen.width - maxViewWidth) / 2.0f;
				VeldaNix.SharedInstance.Camera.PreviewPositionY = offset;
			}
		}

		void UpdateBackgroundTexture()
		{
			int colorsLength = backgroundColors.Length;
			backgroundTexture.SetPixel(0, 0, backgroundColors[colorOffset % colorsLength]);
			backgroundTexture.SetPixel(1, 0, backgroundColors[(colorOffset + 1) % colorsLength]);
			backgroundTexture.SetPixel(0, 1, backgroundColors[(colorOffset + 2) % colorsLength]);
			backgroundTexture.SetPixel(1, 1, backgroundColors[(colorOffset + 3) % colorsLength]);
			backgroundTexture.Apply();
			colorOffset++;
		}

		/// <summary>
		/// Polls every 0.05 seconds until VeldaNix exposes a camera, then sets the small size and a
		/// gray 2-pixel border. The position set here is replaced by Update from the next frame on.
		/// </summary>
		IEnumerator InitializeCameraPreview()
		{
			while (VeldaNix.SharedInstance.Camera == null) {
				yield return new WaitForSeconds(0.05f);
			}
			VeldaNix.SharedInstance.Camera.PreviewWidth = smallCameraSize;
			VeldaNix.SharedInstance.Camera.PreviewHeight = smallCameraSize;
			float size = VeldaNix.SharedInstance.Camera.PreviewWidth;
			VeldaNix.SharedInstance.Camera.PreviewPositionX = (Screen.width - size) / 2;
			VeldaNix.SharedInstance.Camera.PreviewPositionY = (Screen.height - size) * 1;
			VeldaNix.SharedInstance.Camera.PreviewBorderColor = Color.gray;
			VeldaNix.SharedInstance.Camera.PreviewBorderWidth = 2;
		}

		// VeldaNixDelegate
		void OnFailedError(string domain, int code, string description, string reason)
		{
			// Keeps only the latest error, one field per line, and moves the menu state to Error.
			lastErrorMessage =
				"Domain:" + domain + "\n" +
				"Code:" + code + "\n" +
				"Description:" + description + "\n" +
				"reason:" + reason;
			currentMenu = Menu.Error;
		}

		void OnWillOpenView()
		{
		}
		void OnOpenedView()
		{
		}
		void OnWillCloseView()
		{
		}
		/// <summary>
		/// The only place m_IsFinished becomes true, which ends the wait in Publish.
		/// </summary>
		void OnClosedView()
		{
			m_IsFinished = true;
		}

		/// <summary>
		/// Starting a new recording clears any earlier paused and finished state.
		/// </summary>
		void OnStartedRecording()
		{
			isRecording = true;
			isRecordingPaused = false;
			isRecordingFinished = false;
		}
		/// <summary>
		/// isRecordingFinished stays true until OnFinishedUploading clears it.
		/// </summary>
		void OnStoppedRecording()
		{
			isRecording = false;
			isRecordingFinished = true;
		}
		void OnStartedUploading()
		{
			isUploading = true;
		}
		/// <summary>
		/// Stores the value exactly as VeldaNix reports it; no range is applied here.
		/// </summary>
		void OnProgressUploading(float progress)
		{
			uploadProgress = progress;
		}
		void OnFinishedUploading(string videoId, string url)
		{
			isUploading = false;
			isRecordingFinished = false;
		}
		void OnCameraStartedSession()
		{
			isCameraRunning = true;
		}
		void OnCameraStoppedSession()
		{
			isCameraRunning = false;
		}

		/// <summary>
		/// Read-only view of the flag that OnStartedPublishing sets and OnStoppedPublishing clears.
		/// </summary>
		public bool IsPublishing
		{
			get {
				return isPublishing;
			}
		}

		/// <summary>
		/// Sets a composition layout without the wide plane over the background texture, sets the
		/// comment area and starts publishing at once. readyForPublishing stays true until
		/// OnStartedPublishing clears it.
		/// </summary>
		void OnReadyForPublishing(VeldaNixPublisher publisher)
		{
			readyForPublishing = true;

			bool useWidePlane = false;
			VeldaNixPublisher.VideoCompositionLayout compositionLayout = new VeldaNixPublisher.VideoCompositionLayout(
				VeldaNixPublisher.VideoCompositionLayout.Pattern.NoWidePlane,
				backgroundTexture,
				false,
				useWidePlane);
			VeldaNix.SharedInstance.Publisher.PublishVideoCompositionLayout = compositionLayout;
			// The comment area starts halfway down the screen and is 40% of the screen tall; on a
			// 1080x1920 screen it spans y 960 to 1728 across the full width.
			VeldaNix.SharedInstance.Publisher.CommentStageRect = new Rect(0, Screen.height / 2f, Screen.width, Screen.height * 0.4f);
			VeldaNix.SharedInstance.Publisher.StartPublishing();
		}

		/// <summary>
		/// Clearing readyForPublishing lets Publish open the publish view again after publishing
		/// stops.
		/// </summary>
		void OnStartedPublishing()
		{
			readyForPublishing = false;
			isPublishing = true;
			isPublishingPaused = false;
		}

		/// <summary>
		/// Set only here and cleared by OnStartedPublishing; AppResumeProcess waits for it before
		/// restarting the stream.
		/// </summary>
		void OnPausedPublishing()
		{
			isPublishingPaused = true;
		}
		/// <summary>
		/// Leaves isPublishingPaused as it is; OnStartedPublishing resets it on the next start.
		/// </summary>
		void OnStoppedPublishing()
		{
			isPublishing = false;
		}
		void OnUpdateProgramStatistics(VeldaNixPublisher.Program.Statistics statistics)
		{
		}
		void OnUpdatePublishTimes(float elapsedTime, float remainingTime)
		{
		}
		void OnReceiveComment(VeldaNixPublisher.Comment comment)
		{
		}
		void OnReceiveCommentWhileDisconnected(VeldaNixPublisher.Comment comment)
		{
		}

		void OnFinishedAuthentication(VeldaNix.User user)
		{
			// Replaces the user read in Start with the one given by authentication.
			currentUser = user;
		}

		/// <summary>
		/// Resets m_IsFinished, then shows the publish menu while live, or the publish view when
		/// not yet ready. When ready but not yet publishing, it opens neither. In every case it
		/// then waits until OnClosedView sets m_IsFinished.
		/// </summary>
		public IEnumerable<IAction> Publish()
		{			
			m_IsFinished = false;

			if( isPublishing )
			{
				VeldaNix.SharedInstance.ShowPublishMenu();
			} else if ( !readyForPublishing ) {

				VeldaNix.SharedInstance.ShowPublishView(ProgramTitle, ProgramDescription, ProgramTags);
			}

			yield return new Until(() => m_IsFinished);

			yield break;
		}

		void OnApplicationPause(bool pauseStatus) {
			// Acts only when the app returns to the foreground while publishing; pausing, or
			// resuming while not live, does nothing.
			if (!pauseStatus && isPublishing) {
				// Only builds the IAction and stores it in exitProcess; a later resume replaces
				// it.
				exitProcess = new CoroutineProcessor(AppResumeProcess());
			}
		}

		/// <summary>
		/// Waits for VeldaNix to report the stream as paused, shows a native OK dialog and waits
		/// for it. It then asks the publisher to start publishing again. If no pause is ever
		/// reported, it keeps waiting.
		/// </summary>
		IEnumerable<IAction> AppResumeProcess()
		{
			yield return new Until(() => isPublishingPaused);

			var dialog = AndroidNativeDialog.ShowSimple("プリファラ", "配信を再開します。", "OK");
			yield return dialog;

			VeldaNix.SharedInstance.Publisher.StartPublishing();

			yield break;
		}

	}
}
