/*
 * Drives an on-screen IMGUI test menu for the shared VeldaNix instance, covering authentication,
 * the camera preview, recording with upload, live publishing and a portal view. Start loads the
 * feature set, fills a colour-cycling 2x2 background texture, starts a coroutine that sizes the
 * camera preview once the camera exists, and attaches handlers to the instance's events. The
 * handlers set the status flags, user and error text that the menus read, and OnReadyForPublishing
 * also starts the program. OnGUI draws whichever menu currentMenu names, and buttons change
 * currentMenu for the next pass. Every menu is laid out in rows by the same helpers, with row 0
 * kept for the box title.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VeldaNixTestMenu : MonoBehaviour {

	/// <summary>
	/// Chooses the screen corner that GroupRect anchors the menu box to; TopLeft is also the
	/// default branch there.
	/// </summary>
	public enum Gravity : int {
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}
	
	//
	// properties
	//
	public Gravity menuGravity = Gravity.TopLeft;
	/// <summary>
	/// Copied to the shared instance once in Start, so later edits to this field are not passed on
	/// by this class.
	/// </summary>
	public int FramesPerSecond = 24;
	
	[Header("Nicovideo DefaultParams")]
	public VeldaNix.VideoCategory VideoCategory = VeldaNix.VideoCategory.Game;
	public string VideoTitle = "デフォルト動画タイトル";
	public string VideoDescription = "デフォルト動画説明文";
	public List<string> EditableTags = new List<string>(){ "変更", "可能" };
	public List<string> UneditableTags = new List<string>(){ "ゲーム", "実況" };
	
	/// <summary>
	/// Program defaults passed to ShowPublishView, and also to ShowPortalView together with
	/// PickupContents.
	/// </summary>
	[Header("Nicolive DefaultParams")]
	public string ProgramTitle = "デフォルト番組タイトル";
	public string ProgramDescription = "デフォルト番組説明文";
	public List<string> ProgramTags = new List<string>(){ "ゲーム", "実況" };
	
	[Header("PortalView DefaultParams")]
	public List<string> PickupContents = new List<string>(){ "sm9" };
	
	/// <summary>
	/// The menu screens; OnGUI draws exactly one per pass, chosen by currentMenu.
	/// </summary>
	private enum Menu : int {
		Main,
		Auth,
		Camera,		
		Record,
		Publish,
		PublishMore,
		Error,
	}
	
	/// <summary>
	/// Loaded from Resources in Start; MainMenu reads its service flags on every pass, so it has to
	/// be non-null before OnGUI runs.
	/// </summary>
	private VeldaNixFeatures currentFeatures;
	private string broadcasterComment = string.Empty;
	
	private Texture2D backgroundTexture;
	/// <summary>
	/// Rotated across the four pixels of backgroundTexture by colorOffset.
	/// </summary>
	private Color[] backgroundColors = new Color[] { Color.red, Color.blue, Color.green, Color.yellow };
	private int colorOffset = 0;
	
	private VeldaNixMessageDisplayer messageDisplayer;
	private Menu currentMenu;
	/// <summary>
	/// Seconds accumulated since the last colour rotation.
	/// </summary>
	private float updateTime = 0;
	private string lastErrorMessage = null;
	private VeldaNix.User currentUser;
	
	/// <summary>
	/// Status flags written by the event handlers, and for pause by the menu buttons, and read to
	/// decide which rows each menu draws.
	/// </summary>
	private bool isRecording;
	private bool isRecordingPaused;
	private bool isRecordingFinished;
	private bool isUploading;
	private float uploadProgress;
	
	private bool isCameraRunning;
	
	private bool readyForPublishing;
	private bool isPublishing;
	private bool isPublishingPaused;
	
	/// <summary>
	/// Preview edge lengths are 20% and 90% of the shorter screen side, e.g. 216 and 972 on a
	/// 1920x1080 screen.
	/// </summary>
	private float smallCameraSize	{ get { return Mathf.Min(Screen.width, Screen.height) * 0.2f; } }
	private float bigCameraSize		{ get { return Mathf.Min(Screen.width, Screen.height) * 0.9f; } }
	
	//
	// GUI
	//
	private float GUIBaseWidth = Mathf.Min(Screen.width, Screen.height) * 0.4f;
	/// <summary>
	/// Layout units for every row, set when the component is constructed: with a 1080-pixel shorter
	/// side, rows are 432 wide and 108 high, and margins are 27.
	/// </summary>
	private float GUIBaseHeight = Mathf.Min(Screen.width, Screen.height) * 0.1f;
	private float GUIBaseMargin = Mathf.Min(Screen.width, Screen.height) * 0.025f;
	/// <summary>
	/// Styles are created lazily on first use inside OnGUI, where GUI.skin can be read.
	/// </summary>
	private GUIStyle boxStyle;
	private GUIStyle buttonStyle;
	private GUIStyle textFieldStyle;
	private GUIStyle labelStyle;
	private GUIStyle messageStyle;
	
	// Use this for initialization
	void Start() {
		Debug.Log("@ VeldaNixTestMenu Srat - 1");
	
		// 初期メニューはメインメニュー
		currentMenu = Menu.Main;
		
		// 使える機能を取得	
		currentFeatures = (VeldaNixFeatures) Resources.Load("VeldaNixFeatures");
		
		// make background texture
		backgroundTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
		// Fill the texture once now so it already has colours before Update's first one-second
		// rotation.
		UpdateBackgroundTexture();

		Debug.Log("@ VeldaNixTestMenu Srat - 2");
	
		// ユーザー情報を取得(前回取得したユーザー情報から始まる)
		currentUser = VeldaNix.SharedInstance.CurrentUser;
		
		//フレームレート適用
		VeldaNix.SharedInstance.FramesPerSecond = FramesPerSecond;
	
		// カメラプレビューの初期化
		StartCoroutine("InitializeCameraPreview");

		// 認証ダイアログ関連
		VeldaNix.SharedInstance.FailedError += OnFailedError;
		VeldaNix.SharedInstance.WillOpenView += OnWillOpenView;
		VeldaNix.SharedInstance.OpenedView += OnOpenedView;
		VeldaNix.SharedInstance.WillCloseView += OnWillCloseView;
		VeldaNix.SharedInstance.ClosedView += OnClosedView;
		
		// 録画関連
		VeldaNix.SharedInstance.StartedRecording += OnStartedRecording;
		VeldaNix.SharedInstance.StoppedRecording += OnStoppedRecording;
		VeldaNix.SharedInstance.StartedUploading += OnStartedUploading;
		VeldaNix.SharedInstance.ProgressUploading += OnProgressUploading;
		VeldaNix.SharedInstance.FinishedUploading += OnFinishedUploading;
		
		// カメラ関連
		VeldaNix.SharedInstance.CameraStartedSession += OnCameraStartedSession;
		VeldaNix.SharedInstance.CameraStoppedSession += OnCameraStoppedSession;
		
		// 放送関連
		VeldaNix.SharedInstance.ReadyForPublishing += OnReadyForPublishing;
		VeldaNix.SharedInstance.StartedPublishing += OnStartedPublishing;
		VeldaNix.SharedInstance.PausedPublishing += OnPausedPublishing;
		VeldaNix.SharedInstance.StoppedPublishing += OnStoppedPublishing;
		VeldaNix.SharedInstance.UpdateProgramStatistics += OnUpdateProgramStatistics;
		VeldaNix.SharedInstance.UpdatePublishTimes += OnUpdatePublishTimes;
		VeldaNix.SharedInstance.ReceivedCommentInPublishing += OnReceiveComment;
		VeldaNix.SharedInstance.ReceivedCommentWhileDisconnectedInPublishing += OnReceiveCommentWhileDisconnected;
		
		// 認証後のユーザー情報
		VeldaNix.SharedInstance.FinishedAuthentication += OnFinishedAuthentication;
		
		// 画面デバッグ用
		messageDisplayer = new VeldaNixMessageDisplayer(10, (int)(GUIBaseHeight * 0.3));
	}
	
	/// <summary>
	/// Detaches the error, recording, upload, camera, publishing and authentication handlers that
	/// Start attached to the shared instance.
	/// </summary>
	void Destory() {
		VeldaNix.SharedInstance.FailedError -= OnFailedError;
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

	// Update is called once per frame
	void Update () {
		updateTime += Time.deltaTime;
		
		// Rotates about once per second; resetting to zero drops any leftover fraction, so a total
		// of 1.02 s restarts the count at 0, not 0.02.
		if (updateTime > 1.0f) {
			UpdateBackgroundTexture();	
			
			updateTime = 0;		
		}
	}
	
	/// <summary>
	/// Writes four colours into the 2x2 texture starting at colorOffset and wrapping by modulo:
	/// offset 0 gives red, blue, green and yellow at (0,0), (1,0), (0,1) and (1,1), and offset 1
	/// shifts every pixel one colour along, giving blue, green, yellow and red.
	/// </summary>
	void UpdateBackgroundTexture() {
		int maxOffset = backgroundColors.Length;
		backgroundTexture.SetPixel(0, 0, backgroundColors[colorOffset % maxOffset ]);
		backgroundTexture.SetPixel(1, 0, backgroundColors[(colorOffset + 1) % maxOffset ]);	
		backgroundTexture.SetPixel(0, 1, backgroundColors[(colorOffset + 2) % maxOffset ]);
		backgroundTexture.SetPixel(1, 1, backgroundColors[(colorOffset + 3) % maxOffset ]);	
		
		// Apply uploads the SetPixel changes; without it the texture used for background
		// composition would keep its old colours.
		backgroundTexture.Apply();
		
		colorOffset++;
		
	}
	
	// カメラプレビューの初期化処理 - 認証後に実行する -> わりと失敗するので少し遅延させて設定
	IEnumerator InitializeCameraPreview() {
		// Polls every 0.05 s until the shared instance exposes a camera, then applies the small
		// square preview with a grey 2-pixel border.
		while (VeldaNix.SharedInstance.Camera == null) {
				yield return new WaitForSeconds(0.05f);
		}
		
		VeldaNix.SharedInstance.Camera.PreviewWidth = smallCameraSize;
		VeldaNix.SharedInstance.Camera.PreviewHeight = smallCameraSize;
		VeldaNix.SharedInstance.Camera.PreviewBorderColor = Color.gray;
		VeldaNix.SharedInstance.Camera.PreviewBorderWidth = 2.0f;		
	}
	
	//
	// API メソッド結果のコールバック処理
	//
	
	void OnFailedError(string domain, int code, string description, string reason){
		// Keeps the error text for ErrorMenu and switches to that menu, so the next OnGUI pass
		// shows it.
		lastErrorMessage = "Domain:" + domain + "\nCode:" + code + "\nDescription:" + description + "\nreason:" + reason;
		
		Debug.Log("@ OnFailedError");
		Debug.Log("@ Domain:" + domain);
		Debug.Log("@ Code:" + code);
		Debug.Log("@ Desc.:" + description);
		Debug.Log("@ Reason:" + reason);

		currentMenu = Menu.Error;
	}
	
	// 認証ダイアログを開く直前に呼ばれます
	void OnWillOpenView(){
		Debug.Log("will open veldanix dialog");
	}
	
	// 認証ダイアログを開いた直後に呼ばれます
	void OnOpenedView(){
		Debug.Log("opened veldanix dialog");	
	}
	
	// 認証ダイアログを閉じる直前に呼ばれます
	void OnWillCloseView(){
		Debug.Log("will close veldanix dialog");
	}
	
	// 認証ダイアログを閉じた直後に呼ばれます
	void OnClosedView(){
		Debug.Log("closed veldanix dialog");	
	}
	
	/// <summary>
	/// Resets the pause and finished flags so the Record menu shows the Stop and Pause rows for a
	/// fresh recording.
	/// </summary>
	void OnStartedRecording(){
		isRecording = true;
		isRecordingPaused = false;
		isRecordingFinished = false;
	}

	/// <summary>
	/// isRecordingFinished makes the Record menu offer Show UploadView until an upload finishes.
	/// </summary>
	void OnStoppedRecording(){
		isRecording = false;
		isRecordingFinished = true;
	}
	
	void OnStartedUploading() { 
		isUploading = true;
	}
	
	/// <summary>
	/// Shown with the P0 format, so a value of 0.42 appears as a whole-number percentage of 42.
	/// </summary>
	void OnProgressUploading(float progress){
		uploadProgress = progress;
	}
	
	/// <summary>
	/// Clearing isRecordingFinished removes the Show UploadView row until the next recording stops.
	/// </summary>
	void OnFinishedUploading(string videoId, string url) {
		Debug.Log("upload finish: videoId=" + videoId + ", url=" + url);
		isUploading = false;		
		isRecordingFinished = false;
	}
	
	void OnCameraStartedSession() {
		isCameraRunning = true;
	}
	
	void OnCameraStoppedSession() {
		isCameraRunning = false;
	}
	
	/// <summary>
	/// Reached in the publish flow after ShowPublishView; it starts the program right away, and the
	/// StartedPublishing event that follows clears readyForPublishing and sets isPublishing.
	/// </summary>
	void OnReadyForPublishing(VeldaNixPublisher publisher) {
		Debug.Log("Ready for Publishing !");
		readyForPublishing = true;
		
		// コメントビュー表示範囲を下半分に
		VeldaNix.SharedInstance.Publisher.CommentStageRect = new Rect(0, Screen.height / 2f, Screen.width, Screen.height / 2f);		

		// 番組を開始
		VeldaNix.SharedInstance.Publisher.StartPublishing(); 
	}
	

	void OnStartedPublishing(){
		Debug.Log("@ OnStartedPublishing");
		
		readyForPublishing = false;
		isPublishing = true;
		isPublishingPaused = false;
	}
	
	void OnPausedPublishing() {
		isPublishingPaused = true;
	}
	
	/// <summary>
	/// isPublishingPaused is left unchanged here; OnStartedPublishing resets it when a program
	/// starts again.
	/// </summary>
	void OnStoppedPublishing(){
		isPublishing = false;
	}
	
	void OnUpdateProgramStatistics(VeldaNixPublisher.Program.Statistics statistics){
		Debug.Log("statistics: watch=" + statistics.WatchCount + ", comment=" + statistics.CommentCount + ", ts=" + statistics.TimeshiftReservationCount);	
	}
	
	void OnUpdatePublishTimes(float elapsedTime, float remainingTime){
	}
	
	void OnReceiveComment(VeldaNixPublisher.Comment comment){
		Debug.Log("comment: num=" + comment.Number + ", text=" + comment.Text);	
	}

	void OnReceiveCommentWhileDisconnected(VeldaNixPublisher.Comment comment){
		Debug.Log("commentWhileDisconnected: num=" + comment.Number + ", text=" + comment.Text);	
	}

	void OnFinishedAuthentication(VeldaNix.User user){
		Debug.Log("@ user: id = " + user.UserId + ", nickname = " + user.NickName);	
		// Replaces the user shown in the Auth menu.
		currentUser = user;
	}
	
	//
	// 描画処理
	//
	
	void OnGUI() {
		// メニュー描画
		switch(currentMenu) {
		  // Menu methods only change currentMenu, so a click takes effect on the next OnGUI pass;
		  // the debug messages are drawn after the menu, so they appear above it.
		  case Menu.Main:
			MainMenu();
			break;

		  case Menu.Auth:
			AuthMenu();
			break;

		  case Menu.Camera:
			CameraMenu();
			break;

		  case Menu.Record:
			RecordMenu();
			break;
			
		case Menu.Publish:
			PublishMenu ();
			break;
			
		case Menu.PublishMore:
			PublishMoreMenu ();
			break;
			
		case Menu.Error:
			ErrorMenu();
			break;
				
	  }
	
		// デバッグメッセージ
		messageDisplayer.DisplayAll();
	}
	
	/// <summary>
	/// Uses five rows: the title, the error text spanning rows 1 and 2, an empty row 3, and Back in
	/// row 4.
	/// </summary>
	void ErrorMenu() {		
		// Box
		int buttonCount = 5;
		BeginMenuBox("Error", buttonCount);
		
		GUI.Label(new Rect(GUIBaseMargin, GUIBaseHeight + GUIBaseMargin * 2, GUIBaseWidth, (GUIBaseHeight + GUIBaseMargin) * 2), lastErrorMessage);
	
		// back menu
		int index = 4;		
		if (GUIButton("< Back", index)) {
			currentMenu = Menu.Main;	
		}

		// 終了
		EndMenuBox();		
	}
	
	//
	// 各メニュー
	//
	
	void MainMenu() {
		
		// Note: サポートしているサービスに応じて、必要なメニュー
		bool containsNicovideo = (currentFeatures.AvaiableServices & VeldaNixFeatures.Services.Nicovideo) == VeldaNixFeatures.Services.Nicovideo;
		// Bit tests on the flags value: a service counts only if its bit is set in
		// AvaiableServices.
		bool containsNicolive = (currentFeatures.AvaiableServices & VeldaNixFeatures.Services.Nicolive) == VeldaNixFeatures.Services.Nicolive;

		// Title, Auth, Camera and Display Log rows are always drawn, plus Record, Publish and
		// Portal when shown; with both services and nothing running this gives 7 rows.
		int buttonCount = 4;
		if (containsNicolive) { buttonCount++; }
		if (containsNicovideo) { buttonCount++; }
		if (!isRecording && !isPublishing) {
			buttonCount++;
		}
		
		// Box
		BeginMenuBox("VeldaNix Menu (" + Application.unityVersion + ")", buttonCount);
		
		// Row 0 holds the title, so buttons start at 1 and each drawn button takes the next row.
		int index = 1;
	
		// Auth		
		if (GUIButton("Auth Menu >", index++)) {
			currentMenu = Menu.Auth;	
		}
		
		// Camera
		if (GUIButton("Camera Menu >", index++)) {
			currentMenu = Menu.Camera;
		}
		
		// Record Nicovideo		
		if (containsNicovideo) {
			if (GUIButton("Record Menu >", index++)) {
				currentMenu = Menu.Record;
			}
		}
		// Publish
		if (containsNicolive) {
			if (GUIButton("Publish Menu >", index++)) {
				currentMenu = Menu.Publish;
			}
		}

		// Portal is offered only while neither recording nor publishing is running.
		if (!isRecording && !isPublishing) {
			// Portal
			if (GUIButton("Show PortalView", index++)) {
				VeldaNix.SharedInstance.ShowPortalView(PickupContents, ProgramTitle, ProgramDescription, ProgramTags);
			}
		}
		
		
		// Show Messages
		string showMessageLabel = "Display Log:" + (messageDisplayer.display ? "on" : "off");
		if(GUIButton(showMessageLabel, index++)){
			messageDisplayer.display = !messageDisplayer.display;
		}
		
		// 終了
		EndMenuBox();		
	}
	
	/// <summary>
	/// Uses four rows: the title, the user label, DestroySession or Authenticate, and Back.
	/// </summary>
	void AuthMenu() {
		// Box
		BeginMenuBox("Auth Menu", 4);
		
		int index = 1;
		
		// Auth		
		if (currentUser != null) {			
			GUILabel("id: " + currentUser.UserId + ", name:" + currentUser.NickName, index++);
			if (GUIButton("DestroySession", index++)) {	
				VeldaNix.SharedInstance.DestroySession();
				
				// Re-reads the user after the session is destroyed so the menu switches to the
				// logged-out rows.
				currentUser = VeldaNix.SharedInstance.CurrentUser;
			}
		} else {
			GUILabel("no login", index++);
			if (GUIButton("Authenticate", index++)) {
				// currentUser changes only when OnFinishedAuthentication reports a user.
				VeldaNix.SharedInstance.Authenticate();
			}	
		}	
		
		// back menu
		if (GUIButton("< Back", index++)) {
			currentMenu = Menu.Main;	
		}

		// 終了
		EndMenuBox();		
	}
	
	/// <summary>
	/// Uses six rows: the title, the session toggle, gravity, position mode, size, and Back; the
	/// position and size rows are drawn only once the camera exists.
	/// </summary>
	void CameraMenu() {
		// Box
		BeginMenuBox("Camera Menu", 6);
		
		int index = 1;
		
		// toggle
		if (isCameraRunning) {
			if (GUIButton("Stop Session", index++)) {
				VeldaNix.SharedInstance.Camera.StopSession();
			}
		} else {
			if (GUIButton("Start Session", index++)) {
				VeldaNix.SharedInstance.Camera.StartSession();
			}
		}
		
		// change gravity
		if (GUIButton("Change Gravity", index++)) {
			// Cycles the preview gravity 0, 1, 2, 3 and then back to 0.
			int gravityNum = (int)VeldaNix.SharedInstance.Camera.CameraPreviewGravity + 1;
			if (gravityNum > 3) {
				gravityNum = 0;
			}
			
			VeldaNix.SharedInstance.Camera.CameraPreviewGravity = (VeldaNixCamera.PreviewGravity)gravityNum;
		}
		
		if (VeldaNix.SharedInstance.Camera != null) {
			// プレビュー座標系切り替え
			float positionX		= VeldaNix.SharedInstance.Camera.PreviewPositionX;
			float positionY		= VeldaNix.SharedInstance.Camera.PreviewPositionY;
			float previewWidth	= VeldaNix.SharedInstance.Camera.PreviewWidth;

			// 更新
			if (positionX == float.MinValue && positionY == float.MinValue) {
				// Both coordinates at float.MinValue is the state labelled Gravity; clicking sets
				// an explicit centred position, e.g. 852 by 432 for a 216 preview on 1920x1080.
				// Width is used for both axes because this menu keeps the preview square.
				if (GUIButton("Pos : Gravity", index++)) {
					// center
					VeldaNix.SharedInstance.Camera.PreviewPositionX = (Screen.width - previewWidth) / 2;
					VeldaNix.SharedInstance.Camera.PreviewPositionY = (Screen.height - previewWidth) / 2;						
				}
			} else {
				if (GUIButton("Pos : Absolute", index++)) {
					// Setting both coordinates back to float.MinValue returns to the state
					// labelled Gravity.
					VeldaNix.SharedInstance.Camera.PreviewPositionX = float.MinValue;
					VeldaNix.SharedInstance.Camera.PreviewPositionY = float.MinValue;
				}			
			}
				
			// プレビュサイズ変更
			if (GUIButton("Change Size", index++)) {
				// small <-> big
				float newSize = (Mathf.Round(previewWidth) == Mathf.Round(smallCameraSize)) ? bigCameraSize : smallCameraSize;
				// The rounded comparison switches small to big and any other size to small, e.g.
				// 216 becomes 972 and 972 becomes 216.
				VeldaNix.SharedInstance.Camera.PreviewWidth = newSize;
				VeldaNix.SharedInstance.Camera.PreviewHeight = newSize;
			}
		}
		
		// back menu
		if (GUIButton("< Back", index++)) {
			currentMenu = Menu.Main;	
		}

		// 終了
		EndMenuBox();		
	}	
	
	void RecordMenu() {
		// Rows are 2 while publishing (title and Back); 4 while recording (adding Stop and Pause
		// or Resume) or after a recording stops (Start and the upload row); otherwise 3 (Start
		// only).
		int buttonCount = 0;
		if (isPublishing) {
			buttonCount = 2;
		} else {
			buttonCount = isRecording ? 4 : isRecordingFinished ? 4 : 3;
		}
		
		// Box
		BeginMenuBox("Record Menu", buttonCount);
		
		int index = 1;
	
		if (!isPublishing)
		{
			if (isRecording) {		
				// stop
				if (GUIButton("Stop Recording", index++)) {
					VeldaNix.SharedInstance.StopRecording();
				}
				
				// resume/pause - ボタンラベル動的
				if (isRecordingPaused){		
					// isRecordingPaused is set by these buttons, because none of the attached
					// handlers reports a recording pause.
					if (GUIButton("Resume Recording", index++)) {
						VeldaNix.SharedInstance.ResumeRecording();
						// Pause 状態をやめる（例：Statusラベル表示の真偽)
						isRecordingPaused = false;							
					}
				} else {
					if (GUIButton("Pause Recording", index++)) {
						VeldaNix.SharedInstance.PauseRecording();
						// Pause 状態に移ったことを記録（例：Statusラベル表示の真偽)
						isRecordingPaused = true;		
					}
				}
			} else {
				// start
				if (GUIButton("Start Recording", index++)) {
					VeldaNix.SharedInstance.StartRecording();
				}
	
				// upload progress
				if (isUploading) {
					// While uploading, the progress label takes the upload row instead of Show
					// UploadView.
					GUILabel("Now Uploading... " + uploadProgress.ToString("P0"), index++);
				} else {
					// show upload
					if (isRecordingFinished) {
						if (GUIButton("Show UploadView", index++)) {
							VeldaNix.SharedInstance.ShowUploadView(VideoCategory, VideoTitle, VideoDescription, EditableTags, UneditableTags);
						}
					}
				}				
			}
		}

		// back menu
		if (GUIButton("< Back", index++)) {
			currentMenu = Menu.Main;	
		}

		// 終了
		EndMenuBox();		
	}
		
	void PublishMenu() {
		// Rows are 2 while recording; 6 while publishing (Stop, Pause or Resume, Show PublishMenu,
		// More); otherwise 3 (the waiting label or Show PublishView).
		int buttonCount = 0;
		if (isRecording) {
			buttonCount = 2;
		} else {
			buttonCount = isPublishing ? 6 : 3;
		}
		
		// Box
		BeginMenuBox("Publish Menu", buttonCount);
		
		int index = 1;
		
		if (!isRecording) {
			if (isPublishing) {
				// stop
				if (GUIButton("Stop Publishing", index++)) {
					VeldaNix.SharedInstance.Publisher.StopPublishing();
				}
				
				// resume / pause
				if (isPublishingPaused) {
					if (GUIButton("Resume Publishing", index++)) {
						// Resuming goes through StartPublishing again; the flag is cleared here as
						// well as by OnStartedPublishing.
						VeldaNix.SharedInstance.Publisher.StartPublishing();
						isPublishingPaused = false;
					}					
				} else {
					if (GUIButton("Pause Publishing", index++)) {
						VeldaNix.SharedInstance.Publisher.PausePublishing();
						isPublishingPaused = true;
					}
				}
				
				if (GUIButton("Show PublishMenu", index++)) {
					Debug.Log("@ Show PublishView - 1");
					VeldaNix.SharedInstance.ShowPublishMenu();
					Debug.Log("@ Show PublishView - 2");
				}
				
				// 追加メニュー移行ボタン
				if (GUIButton("More >", index++)) {
					currentMenu = Menu.PublishMore;
				}
			} else {
				// Between OnReadyForPublishing and OnStartedPublishing only a waiting label is
				// drawn, so Show PublishView is not offered again.
				if (readyForPublishing) {
					GUILabel("Prepare publishing ..", index++);
				} else {
					if (GUIButton("Show PublishView", index++)) {
						Debug.Log("@ Show PublishView - 3");
						VeldaNix.SharedInstance.ShowPublishView(ProgramTitle, ProgramDescription, ProgramTags);
						Debug.Log("@ Show PublishView - 4");
					}
				}
			}
		}
		
		// back menu
		if (GUIButton("< Back", index++)) {
			currentMenu = Menu.Main;	
		}

		// 終了
		EndMenuBox();		
	}

	void PublishMoreMenu() {	
		// Rows in order are the label at 1 and the text field at 2, then Post at 3 when there is
		// text, followed by the background toggle, volume, and Back; the later rows move up one
		// when Post is hidden.
		int buttonCount = 6;
		
		// Box
		BeginMenuBox("Publish Menu", buttonCount);
		
		int index = 1;

		// 放送者コメント送信
		GUILabel("Broadcaster Comment:", index++);
		broadcasterComment = GUITextField(broadcasterComment, index++);
		
		// Post appears only for non-empty text, and the field is emptied after posting.
		if (broadcasterComment.Length > 0) {
			if (GUIButton("Post", index++)) {
				VeldaNix.SharedInstance.Publisher.PostBroadcasterComment(broadcasterComment);
				broadcasterComment = string.Empty;	
			}
		}
		
		// 背景合成
		VeldaNixPublisher.VideoCompositionLayout layout = VeldaNix.SharedInstance.Publisher.PublishVideoCompositionLayout;
		// A non-null layout means composition with backgroundTexture is on; each toggle changes
		// the layout and then restarts publishing.
		if (layout != null) {
			if (GUIButton("BG Composit: ON", index++)) {
				VeldaNix.SharedInstance.Publisher.PublishVideoCompositionLayout = null;
				VeldaNix.SharedInstance.Publisher.RestartPublishing();
			}
		} else {
			if (GUIButton("BG Composit: OFF", index++)) {
				VeldaNixPublisher.VideoCompositionLayout newLayout = new VeldaNixPublisher.VideoCompositionLayout(VeldaNixPublisher.VideoCompositionLayout.Pattern.PortraitCenter, backgroundTexture, true, false);
				VeldaNix.SharedInstance.Publisher.PublishVideoCompositionLayout = newLayout;
				VeldaNix.SharedInstance.Publisher.RestartPublishing();
			}
		}
		
		// プレビュー音声ボリューム
		float volume = VeldaNix.SharedInstance.Publisher.LiveAudioVolume;
		if (GUIButton("LiveAudioVolme: " + string.Format("{0:f1}", volume), index++)) {
			// Steps the volume by 0.1 and wraps: 0.95 becomes 1.05 and is clamped to 1.0, and a
			// click at 1.0 gives 0.0.
			volume = (volume >= 1.0f) ? 0.0f : volume + 0.1f;
			volume = (volume > 1.0f) ? 1.0f : volume;
			
			VeldaNix.SharedInstance.Publisher.LiveAudioVolume = volume;
		}	
		
		// back menu
		if (GUIButton("< Back", index++)) {
			// Back returns to the Publish menu rather than to Main.
			currentMenu = Menu.Publish;	
		}

		// 終了
		EndMenuBox();		
	}
	
	//
	// GUIパーツ
	//

	void BeginMenuBox(string title, int count) {
		// Box
		Rect groupRect = GroupRect(count);
		// Opens a GUI group, so every row rect below is relative to the box's top-left corner;
		// EndMenuBox has to close it on every path.
		GUI.BeginGroup(groupRect);

		// The box style is a copy of the skin's box, with its font size and top padding scaled
		// from the layout units.
		if (boxStyle == null) {
			boxStyle = new GUIStyle(GUI.skin.box);
			boxStyle.fontSize = (int)(GUIBaseHeight * 0.4);
			boxStyle.padding.top = (int)GUIBaseMargin * 2;
		}
		
		GUI.Box(new Rect(0, 0, groupRect.width, groupRect.height), title, boxStyle);
	}
	
	void EndMenuBox() {
		GUI.EndGroup();		
	}
	
	/// <summary>
	/// Draws a button in row index and returns true on the pass in which it is clicked; the style
	/// is set up from the skin on first use.
	/// </summary>
	bool GUIButton(string text, int index) {
		if (buttonStyle == null) {
			buttonStyle = GUI.skin.button;
			buttonStyle.fontSize = (int)(GUIBaseHeight * 0.4);
		}

		return GUI.Button(ButtonRectAt(index), text, buttonStyle);
	}
	
	void GUILabel(string text, int index) {
		if (labelStyle == null) {
			labelStyle = GUI.skin.label;
			labelStyle.fontSize = (int)(GUIBaseHeight * 0.3);
			labelStyle.alignment = TextAnchor.LowerCenter;
		}

		GUI.Label(ButtonRectAt(index), text, labelStyle);
	}
	
	string GUITextField(string text, int index) {
		if (textFieldStyle == null) {
			textFieldStyle = GUI.skin.textField;
			textFieldStyle.fontSize = (int)(GUIBaseHeight * 0.4);
		}

		return GUI.TextField(ButtonRectAt(index), text, textFieldStyle);
	}
	
	/// <summary>
	/// A row's top edge is (height + margin) * index + margin inside the group: with 108 and 27,
	/// row 1 starts at 162 and row 4 at 567.
	/// </summary>
	Rect ButtonRectAt(int index) {
		Rect buttonRect = new Rect(
			GUIBaseMargin,
			(GUIBaseHeight + GUIBaseMargin) * index + GUIBaseMargin,
			GUIBaseWidth,
			GUIBaseHeight
		);
		
		return buttonRect;
	}

	/// <summary>
	/// The box is sized to fit count rows: 4 rows on a 1080-pixel shorter side give 486 by 567.
	/// menuGravity then places it one margin from the chosen corner, e.g. x = 1920 - 27 - 486 =
	/// 1407 for TopRight.
	/// </summary>
	Rect GroupRect(int buttonCount) {
		float width 	= GUIBaseWidth + GUIBaseMargin * 2;
		float height 	= (GUIBaseHeight + GUIBaseMargin) * buttonCount + GUIBaseMargin;

		switch (menuGravity) {
		  case Gravity.TopRight:
			return new Rect(Screen.width - GUIBaseMargin - width, GUIBaseMargin, width, height);
			
		  case Gravity.BottomLeft:
			return new Rect(GUIBaseMargin, Screen.height - GUIBaseMargin - height, width, height);
		
		  case Gravity.BottomRight:
			return new Rect(Screen.width - GUIBaseMargin - width, Screen.height - GUIBaseMargin - height, width, height);
			
		  case Gravity.TopLeft:
		  default:
			return new Rect(GUIBaseMargin, GUIBaseMargin, width, height);
		}
	}
}
