using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class VeldaNix : MonoBehaviour
{
	[Serializable]
	public enum ConfigurationMode
	{
		Debug,
		Release
	}

	[Serializable]
	public enum VideoCategory
	{
		Music = 0,
		Entertaiment,
		Anime,
		Game,
		Radio,
		Sport,
		Science,
		Cooking,
		Politics,
		Animal,
		History,
		Nature,
		Lecture,
		Play,
		Sing,
		Dance,
		Draw,
		NicoTech,
		IdolMaster,
		Toho,
		Vocaloid,
		Are,
		Diary,
		Other,
		VeldaNixIndies,
		Travel,
		Drive,
		Handcraft,
		Make,
		R18
	}

	#region Implementation
	
	public class Implementation
	{
		public Implementation()
		{
		}

		public virtual VeldaNixCamera Camera { get { return null; } }
		public virtual VeldaNixPublisher Publisher { get { return null; } }

		public virtual bool ShowUploadView( VideoCategory category, string title, string description, List<string> editableTags, List<string> uneditableTags ){
			return false;
		}
		public virtual bool ShowPublishView( string title="", string description="", List<string> uneditableTags=null ){
			return false;
		}
		public virtual bool ShowPublishMenu(){
			return false;
		}
		public virtual bool ShowPortalView( List<string> pickupContents=null, string title="", string description="", List<string> uneditableTags=null ){
			return false;
		}

		public virtual void StartRecording(){
		}
		public virtual void StopRecording(){
		}
		public virtual void PauseRecording(){
		}
		public virtual void ResumeRecording(){			
		}
		public virtual int FramesPerSecond  { get { return 0; } set {} }
		public virtual string Version { get { return "0.00"; } }

		public virtual bool IsRecording() { return false; }
		public virtual bool IsUploading() { return false; }
		public virtual bool HasRecordedMovie() { return false; }
		
		public virtual bool IsEnabled { get { return false; } }
		
		public virtual void ReadyForPublishing( VeldaNixPublisher.Program program ){
		}
		public virtual void UpdateProgramStatistics( VeldaNixPublisher.Program.Statistics statistics ){
		}
		public virtual void FinishPublishing(){
		}

		public virtual void Authenticate(){
		}
		public virtual void DestroySession(){
		}
		public virtual User CurrentUser{ get { return null; } }
		
		public virtual bool IsViewVisible { get{ return false;}}
		public virtual bool IsChildViewVisible { get{ return false;}}
		
		public virtual void OnEndDraw() {}
		public virtual void OnPause() {}
		public virtual void OnResume() {}
		public virtual void OnScreenSizeChange(int width, int height){}
	}
	
	#endregion

	public delegate void FailedErrorDelegate(string domain, int code, string description, string reason);
	public event FailedErrorDelegate FailedError;
	
	public delegate void WillOpenViewDelegate();
	public event WillOpenViewDelegate WillOpenView;
		
	public delegate void OpenedViewDelegate();
	public event OpenedViewDelegate OpenedView;
	
	public delegate void WillCloseViewDelegate();
	public event WillCloseViewDelegate WillCloseView;
	
	public delegate void ClosedViewDelegate();
	public event ClosedViewDelegate ClosedView;
	
	public delegate void WillOpenChildViewDelegate();
	public event WillOpenChildViewDelegate WillOpenChildView;
	
	public delegate void OpenedChildViewDelegate();
	public event OpenedChildViewDelegate OpenedChildView;
	
	public delegate void WillChangeSizeChildViewDelegate(Rect toFrame);
	public event WillChangeSizeChildViewDelegate WillChangeSizeChildView;
	
	public delegate void ChangedSizeChildViewDelegate(Rect fromFrame);
	public event ChangedSizeChildViewDelegate ChangedSizeChildView;
	
	public delegate void WillCloseChildViewDelegate();
	public event WillCloseChildViewDelegate WillCloseChildView;
	
	public delegate void ClosedChildViewDelegate();
	public event ClosedChildViewDelegate ClosedChildView;
	
	public delegate void StartedRecordingDelegate();
	public event StartedRecordingDelegate StartedRecording;

	public delegate void StoppedRecordingDelegate();
	public event StoppedRecordingDelegate StoppedRecording;

	public delegate void PausedRecordingDelegate();
	public event PausedRecordingDelegate PausedRecording;
	
	public delegate void ResumedRecordingDelegate();
	public event ResumedRecordingDelegate ResumedRecording;
	
	public delegate void StartedUploadingDelegate();
	public event StartedUploadingDelegate StartedUploading;

	public delegate void FinishedUploadingDelegate(string videoId, string url);
	public event FinishedUploadingDelegate FinishedUploading;

	public delegate void ProgressUploadingDelegate(float progress);
	public event ProgressUploadingDelegate ProgressUploading;
	
	public delegate void ReadyForPublishingDelegate(VeldaNixPublisher publisher);
	public event ReadyForPublishingDelegate ReadyForPublishing;

	public delegate void StartedPublishingDelegate();
	public event StartedPublishingDelegate StartedPublishing;

	public delegate void StoppedPublishingDelegate();
	public event StoppedPublishingDelegate StoppedPublishing;

	public delegate void PausedPublishingDelegate();
	public event PausedPublishingDelegate PausedPublishing;
	
	public delegate void BeginWaitingForPublishingDelegate();
	public event BeginWaitingForPublishingDelegate BeginWaitingForPublishing;

	public delegate void UpdateProgramStatisticsDelegate(VeldaNixPublisher.Program.Statistics statistics);
	public event UpdateProgramStatisticsDelegate UpdateProgramStatistics;

	public delegate void UpdatePublishTimesDelegate(float elapsedTime, float remainingTime);
	public event UpdatePublishTimesDelegate UpdatePublishTimes;

	public delegate void ReceivedCommentInPublishingDelegate(VeldaNixPublisher.Comment comment);
	public event ReceivedCommentInPublishingDelegate ReceivedCommentInPublishing;

	public delegate void ReceivedCommentWhileDisconnectedInPublishingDelegate(VeldaNixPublisher.Comment comment);
	public event ReceivedCommentWhileDisconnectedInPublishingDelegate ReceivedCommentWhileDisconnectedInPublishing;
	
	public delegate void PostedBroadcasterCommentDelegate();
	public event PostedBroadcasterCommentDelegate PostedBroadcasterComment;

	public delegate void CameraStartedSessionDelegate();
	public event CameraStartedSessionDelegate CameraStartedSession;
	
	public delegate void CameraStoppedSessionDelegate();
	public event CameraStoppedSessionDelegate CameraStoppedSession;
	
	#region Implementation for Authentication
	public class User
	{
		public string UserId;
		public string NickName;
		public string ThumbnailURL;
		public string ThumbnailSmallURL;
		public bool IsPremium;
		
		public User( Dictionary<string,object> dictionary ){
			UserId = (string)dictionary["user_id"];
			NickName = (string)dictionary["nickname"];
			ThumbnailURL = (string)dictionary["thumbnail_url"];
			ThumbnailSmallURL = (string)dictionary["thumbnail_small_url"];
			IsPremium = (bool)dictionary["premium"];
		}
	}
	
	public delegate void FinishedAuthenticationDelegate(User user);
	public event FinishedAuthenticationDelegate FinishedAuthentication;
	#endregion

	#region SharedInstance
	
	private static object lockObject = new object();
	private static VeldaNix instance = null;

	// Singleton
	public static VeldaNix SharedInstance
	{
		get
		{
			lock(lockObject)
			{
				if (instance == null)
				{
					// 既にアタッチされていないか探す
					instance = FindObjectOfType(typeof(VeldaNix)) as VeldaNix;
					
					// Unity でインスタンスがアタッチされていないと aloc されていないので自動生成
					if (instance == null)
					{
						bool raiseError = true;
						if( Application.isEditor && !Application.isPlaying ){
							raiseError = false;
						}
						if( raiseError ){
							GameObject singletonObject = new GameObject("VeldaNix");
							instance = singletonObject.AddComponent<VeldaNix>();
						}
					}
				}
				
				return instance;
			}
		}
	}
	#endregion
	
	#region Member Variables
	public VeldaNixCamera Camera
	{
		get { return implementation.Camera; }
	}
	public VeldaNixPublisher Publisher
	{
		get { return implementation.Publisher; }
	}			
	public int FramesPerSecond
	{
		get{ return implementation.FramesPerSecond; }
		set{ implementation.FramesPerSecond = value; }
	}
	public string Version
	{
		get{ return implementation.Version; }
	}
	public bool IsEnabled
	{
		get{ return implementation.IsEnabled; }
	}
	public bool IsViewVisible
	{
		get{ return implementation.IsViewVisible;}
	}
	public bool IsChildViewVisible
	{
		get{ return implementation.IsChildViewVisible;}
	}
	public User CurrentUser
	{
		get{ return implementation.CurrentUser;}
	}

	[Header ("VeldaNix OAuth")]
	public string clientId;
	public string clientSecret;
	
	[Space (10)]
	public ConfigurationMode configurationMode;
	
	private Implementation implementation;
	private Coroutine renderCoroutine;	
	#endregion

	#region Member Functions
	
	#region Authenticate

	/// <summary>
	/// ニコニコアカウントでログインする
	/// </summary>
	/// <remarks>
	/// ニコニコアカウントによる認証を行います。
	/// 認証が成功するとユーザ名、ニックネーム、アカウント種別などの
	/// 情報を取得できます。
	/// </remarks>	
	public void Authenticate(){
		implementation.Authenticate();
	}
	
	/// <summary>
	/// ニコニコアカウントセッションを廃棄する
	/// </summary>
	/// <remarks>
	/// 現在のニコニコアカウントセッションを廃棄します。
	/// ユーザ情報に関係する各プロパティも初期化します。
	/// </remarks>
	public void DestroySession(){
		implementation.DestroySession();
	}
	#endregion
	
	#region Recording
	/// <summary>
	/// 記録を開始する
	/// </summary>
	/// <remarks>
	/// ゲーム画面を記録し、動画ファイルを mp4
	/// 形式で作成します。
	/// 作成が行われている間は IsRecording()
	/// 関数が true を返します。
	/// ニコニコ動画へのアップロードは行いません。
	/// </remarks>
	public void StartRecording(){
		implementation.StartRecording();
	}

	/// <summary>
	/// 記録を終了する
	/// </summary>
	/// <remarks>
	/// 記録を終了し、動画ファイルを保存します。
	/// </remarks>
	public void StopRecording(){
		implementation.StopRecording();
	}
	
	/// <summary>
	/// 記録を一時停止する
	/// </summary>
	/// <remarks>
	/// 記録を一時停止し、動画ファイルを一時保存します。
	/// </remarks>
	public void PauseRecording(){
		implementation.PauseRecording();
	}

	/// <summary>
	/// 記録を再開する
	/// </summary>
	/// <remarks>
	/// 一時停止中の記録を再開します。
	/// </remarks>
	public void ResumeRecording(){
		implementation.ResumeRecording();			
	}

	/// <summary>
	/// ゲーム画面を記録中か否かを取得する
	/// </summary>
	/// <remarks>
	/// このプロパティは読み取り専用です。
	/// </remarks>
	/// <value>
	/// 記録中であれば true
	/// 記録中でなければ false
	/// </value>
	public bool IsRecording
	{
		get { return implementation.IsRecording(); }
	}
	
	/// <summary>
	/// 記録された動画が存在するか否かを取得する
	/// </summary>
	/// <remarks>
	/// このプロパティは読み取り専用です。
	/// </remarks>
	/// <value>
	/// 記録された動画が存在していれば true
	/// 存在していなければ false
	/// </value>
	public bool HasRecordedMovie{
		get{ return implementation.HasRecordedMovie(); }
	}
	#endregion
	
	#region Upload Movie

	/// <summary>
	/// アップロードモーダルビューを表示する。
	/// </summary>
	/// <returns>表示に成功すれば true / 失敗すれば false</returns>
	/// <param name="category">動画のカテゴリ</param>
	/// <param name="title">初期の動画のタイトル</param>
	/// <param name="description">初期の動画の説明</param>
	/// <param name="editableTags">動画に付与するユーザが編集可能な初期タグ</param>
	/// <param name="uneditableTags">動画に付与するユーザが編集不可能なタグ</param>
	public bool ShowUploadView( VideoCategory category=VideoCategory.Game, string title="", 
	                           string description="", List<string> editableTags=null, List<string> uneditableTags=null ){
		return implementation.ShowUploadView(category, title, description, editableTags, uneditableTags);
	}
	
	public bool ShowPublishView( string title="", string description="", List<string> uneditableTags=null ){
		return implementation.ShowPublishView (title, description, uneditableTags);
	}
	
	public bool ShowPublishMenu(){
		return implementation.ShowPublishMenu ();
	}

	public bool ShowPortalView( List<string> pickupContents=null, 
	                           string title="", string description="", List<string> uneditableTags=null ){
		return implementation.ShowPortalView (pickupContents, title, description, uneditableTags);
	}
	
	/// <summary>
	/// アップロード中かどうかを取得する
	/// </summary>
	/// <remarks>
	/// このプロパティは読み取り専用です。
	/// </remarks>
	/// <value>
	/// アップロード中であれば true
	/// アップロード中でなければ false
	/// </value>
	public bool IsUploading
	{
		get{ return implementation.IsUploading();}
	}

	#endregion
	#endregion
		
	#region VeldaNixMessageReceiver Methods
	
	[Obsolete("use method IsEnabled instead")]
	public bool IsSupported
	{
		get{ return implementation.IsEnabled;}
	}
	
	#region Obsolete Camera Functions
	[Obsolete("use method Camera.StartSession instead")]
	public void CameraStartSession()
	{
		implementation.Camera.StartSession();
	}
	
	[Obsolete("use method Camera.StopSession instead")]
	public void CameraStopSession()
	{
		implementation.Camera.StopSession();
	}
	
	[Obsolete("use method Camera.IsRunning instead")]
	public bool CameraIsRunning()
	{
		return implementation.Camera.IsRunning;
	}
	
	[Obsolete("use method Camera.IsRecording instead")]
	public bool CameraIsRecording()
	{
		return implementation.Camera.IsRecording;
	}
	
	[Obsolete("use method Camera.IsAudioOnly instead")]
	public bool CameraIsAudioOnly()
	{
		return implementation.Camera.IsAudioOnly;
	}
	
	[Obsolete("use method Camera.IsAudioOnly instead")]
	public void CameraSetAudioOnly(bool audioOnly)
	{
		implementation.Camera.IsAudioOnly = audioOnly;
	}
	
	[Obsolete("use method Camera.IsPreviewVisible instead")]
	public bool CameraIsPreviewVisible()
	{
		return implementation.Camera.IsPreviewVisible;
	}
	
	[Obsolete("use method Camera.IsPreviewVisible instead")]
	public void CameraSetPreviewVisible(bool visible)
	{
		implementation.Camera.IsPreviewVisible = visible;
	}
	
	[Obsolete("use method Camera.PreviewGravity instead")]
	public VeldaNixCamera.PreviewGravity CameraGetPreviewGravity()
	{
		return implementation.Camera.CameraPreviewGravity;
	}
	
	[Obsolete("use method Camera.PreviewGravity instead")]
	public void CameraSetPreviewGravity(VeldaNixCamera.PreviewGravity gravity)
	{
		implementation.Camera.CameraPreviewGravity = gravity;
	}
	
	[Obsolete("use method Camera.PreviewRect instead")]
	public float CameraGetPreviewPositionX()
	{
		return implementation.Camera.PreviewPositionX;
	}
	
	[Obsolete("use method Camera.PreviewRect instead")]
	public void CameraSetPreviewPositionX(float x)
	{
		implementation.Camera.PreviewPositionX = x;
	}
	
	[Obsolete("use method Camera.PreviewRect instead")]
	public float CameraGetPreviewPositionY()
	{
		return implementation.Camera.PreviewPositionY;
	}
	
	[Obsolete("use method Camera.PreviewRect instead")]
	public void CameraSetPreviewPositionY(float y)
	{
		implementation.Camera.PreviewPositionY = y;
	}
	
	[Obsolete("use method Camera.PreviewRect instead")]
	public float CameraGetPreviewWidth()
	{
		return implementation.Camera.PreviewWidth;
	}
	
	[Obsolete("use method Camera.PreviewRect instead")]
	public void CameraSetPreviewWidth(float width)
	{
		implementation.Camera.PreviewWidth = width;
	}
	
	[Obsolete("use method Camera.PreviewRect instead")]
	public float CameraGetPreviewHeight()
	{
		return implementation.Camera.PreviewHeight;
	}
	
	[Obsolete("use method Camera.PreviewRect instead")]
	public void CameraSetPreviewHeight(float height)
	{
		implementation.Camera.PreviewHeight = height;
	}
	
	[Obsolete("use method Camera.PreviewBorderWidth instead")]
	public float CameraGetPreviewBorderWidth()
	{
		return implementation.Camera.PreviewBorderWidth;
	}
	
	[Obsolete("use method Camera.PreviewBorderWidth instead")]
	public void CameraSetPreviewBorderWidth(float width)
	{
		implementation.Camera.PreviewBorderWidth = width;
	}
	
	[Obsolete("use method Camera.PreviewBorderColor instead")]
	public void CameraSetPreviewBorderColor( float red, float green, float blue, float alpha )
	{
		implementation.Camera.PreviewBorderColor = new Color ( red, green, blue, alpha);
	}
	
	[Obsolete("use method Camera.PreviewMargin instead")]
	public float CameraGetPreviewMargin()
	{
		return implementation.Camera.PreviewMargin;
	}
	
	[Obsolete("use method Camera.PreviewMargin instead")]
	public void CameraSetPreviewMargin(float margin)
	{
		implementation.Camera.PreviewMargin = margin;
	}
	
	[Obsolete("use method Camera.IsVideoRecordingSupported instead")]
	public bool CameraIsVideoRecordingSupported()
	{
		return implementation.Camera.IsVideoRecordingSupported;
	}
	
	[Obsolete("use method Camera.IsAudioRecordingSupported instead")]
	public bool CameraIsAudioRecordingSupported()
	{
		return implementation.Camera.IsAudioRecordingSupported;
	}
	
	[Obsolete("use method Camera.CheckCameraRecordingPermission instead")]
	public bool CameraIsAudioCheckRecordingPermission()
	{
		return implementation.Camera.CheckCameraRecordingPermission ();
	}
	
	[Obsolete("use method Camera.MicrophoneGain instead")]
	public float CameraGetMicrophoneGain()
	{
		return implementation.Camera.MicrophoneGain;
	}
	
	[Obsolete("use method Camera.MicrophoneGain instead")]
	public void CameraSetMicrophoneGain(float gain)
	{
		implementation.Camera.MicrophoneGain = gain;
	}
	#endregion
	
	void VeldaNixDidFailWithError(string json)
	{
		if ( json != null && json.Length > 0 )
		{
			Dictionary<string,object> dictionary = VeldaNixMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if ( dictionary != null )
			{
				var domain = string.Empty;
				var code = 0;
				var reason = string.Empty;
				var description = string.Empty;

				if ( dictionary.ContainsKey("domain") )
					domain = (string)dictionary ["domain"];
				if ( dictionary.ContainsKey("code") )
				{
					if (dictionary["code"] is string) {
						code = dictionary["code"].GetHashCode();
						reason = (string)dictionary["code"];
					} else {
						code = (int)((Int64)dictionary ["code"]);
					}
				}
				if ( dictionary.ContainsKey("description") )
					description = (string)dictionary ["description"];
				if ( dictionary.ContainsKey("reason") )
				{
					var aReason = (string)dictionary ["reason"];
					if ( aReason != string.Empty ) {
						reason = aReason;
					}
				}

				if( FailedError != null ){
					FailedError( domain, code, description, reason );
				}
			}
		}
	}

	void VeldaNixWillShowView()
	{
		if( WillOpenView != null ){
			WillOpenView();
		}
	}
	
	void VeldaNixDidShowView()
	{
		if( OpenedView != null ){
			OpenedView();
		}
	}
	
	void VeldaNixWillHideView()
	{
		if( WillCloseView != null ){
			WillCloseView();
		}
	}
	
	void VeldaNixDidHideView()
	{
		if( ClosedView != null ){
			ClosedView();
		}
	}
	
	void VeldaNixWillShowChildView()
	{
		if( WillOpenChildView != null ){
			WillOpenChildView();
		}
	}
	
	void VeldaNixDidShowChildView()
	{
		if( OpenedChildView != null ){
			OpenedChildView();
		}
	}

	double DoubleOrLongAsDouble( object value ){
		if ( value is double ) {
			return (double)value;
		} else if ( value is Int64 ) {
			return (Int64)value;
		}
		return 0.0;
	}

	void VeldaNixWillChangeChildView(string json)
	{
		if ( json != null && json.Length > 0 )
		{
			Dictionary<string,object> dictionary = VeldaNixMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if ( dictionary != null )
			{
				Rect toFrame = new Rect();
				toFrame.x = (float)DoubleOrLongAsDouble( dictionary["x"] );
				toFrame.y = (float)DoubleOrLongAsDouble( dictionary["y"] );
				toFrame.width = (float)DoubleOrLongAsDouble( dictionary["width"] );
				toFrame.height = (float)DoubleOrLongAsDouble( dictionary["height"] );
			
				if( WillChangeSizeChildView != null ){
					WillChangeSizeChildView( toFrame );
				}					
			}
		}
	}
	
	void VeldaNixDidChangeChildView(string json)
	{
		if ( json != null && json.Length > 0 )
		{
			Dictionary<string,object> dictionary = VeldaNixMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if ( dictionary != null )
			{
				Rect fromFrame = new Rect();
				fromFrame.x = (float)DoubleOrLongAsDouble( dictionary["x"] );
				fromFrame.y = (float)DoubleOrLongAsDouble( dictionary["y"] );
				fromFrame.width = (float)DoubleOrLongAsDouble( dictionary["width"] );
				fromFrame.height = (float)DoubleOrLongAsDouble( dictionary["height"] );

				if( ChangedSizeChildView != null ){
					ChangedSizeChildView( fromFrame );
				}					
			}
		}
	}

	void VeldaNixWillHideChildView()
	{
		if( WillCloseChildView != null ){
			WillCloseChildView();
		}
	}
	
	void VeldaNixDidHideChildView()
	{
		if( ClosedChildView != null ){
			ClosedChildView();
		}
	}
	
	void VeldaNixDidStartRecording()
	{
		if( StartedRecording != null ){
			StartedRecording();
		}
	}

	void VeldaNixDidFinishRecording()
	{
		if( StoppedRecording != null ){
			StoppedRecording();
		}
	}	

	void VeldaNixDidPauseRecording()
	{
		if( PausedRecording != null ){
			PausedRecording();
		}
	}
	
	void VeldaNixDidResumeRecording()
	{
		if( ResumedRecording != null ){
			ResumedRecording();
		}
	}
	
	void VeldaNixDidStartUploading()
	{
		if( StartedUploading != null ){
			StartedUploading();
		}
	}
	
	void VeldaNixDidFinishUploading(string json)
	{
		if ( json != null && json.Length > 0 )
		{
			Dictionary<string,object> dictionary = VeldaNixMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if ( dictionary != null )
			{
				var videoId = (string)dictionary["videoId"];
				var url = (string)dictionary["url"];
				if( FinishedUploading != null ){
					FinishedUploading(videoId, url);
				}
			}
		}
	}

	void VeldaNixDidProgressUploading(string json)
	{
		if ( json != null && json.Length > 0 )
		{
			Dictionary<string,object> dictionary = VeldaNixMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if ( dictionary != null && dictionary.ContainsKey("progress") )
			{
				var progress = (float) DoubleOrLongAsDouble( dictionary["progress"] );
				if( ProgressUploading != null ){
					ProgressUploading(progress);
				}
			}
		}
	}
	
	void VeldaNixCameraDidStartSession()
	{
		if( CameraStartedSession != null ){
			CameraStartedSession ();
		}
	}
	
	void VeldaNixCameraDidStopSession()
	{
		if( CameraStoppedSession != null ){
			CameraStoppedSession ();
		}
	}
	
	void VeldaNixReadyForPublishing(string json)
	{
		if ( json != null && json.Length > 0 )
		{
			var program = new VeldaNixPublisher.Program(json);
			implementation.ReadyForPublishing (program);
			if (ReadyForPublishing != null) {
				ReadyForPublishing (implementation.Publisher);
			}
		}
	}
	
	void VeldaNixDidStartPublishing()
	{
		if( StartedPublishing != null ){
			StartedPublishing();
		}
		ActivateAudio(true);
		ActivateVideo(true);
	}
	
	void VeldaNixDidFinishPublishing()
	{
		implementation.FinishPublishing();
		if( StoppedPublishing != null ){
			StoppedPublishing();
		}
		ActivateAudio(false);
		ActivateVideo(false);
	}
	
	void VeldaNixDidPausePublishing()
	{
		if( PausedPublishing != null ){
			PausedPublishing();
		}
		ActivateAudio(false);
	}
	
	void VeldaNixDidBeginWaitingForPublishing()
	{
		if( BeginWaitingForPublishing != null ){
			BeginWaitingForPublishing();
		}
	}
	
	void VeldaNixDidUpdateProgramStatistics(string json)
	{
		if ( json != null && json.Length > 0 )
		{
			var statistics = new VeldaNixPublisher.Program.Statistics(json);
			implementation.UpdateProgramStatistics(statistics);
			if (UpdateProgramStatistics != null) {
				UpdateProgramStatistics (statistics);
			}
		}
	}

	void VeldaNixDidUpdatePublishTimes(string json)
	{
		if ( json != null && json.Length > 0 )
		{
			Dictionary<string,object> dictionary = VeldaNixMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if ( dictionary != null )
			{
				var elapsedTime = (float) DoubleOrLongAsDouble( dictionary["elapsed_time"] );
				var remainingTime = (float) DoubleOrLongAsDouble( dictionary["remaining_time"] );
				if( UpdatePublishTimes != null ){
					UpdatePublishTimes(elapsedTime, remainingTime);
				}
			}
		}
	}
	
	void VeldaNixDidReceiveCommentInPublishing(string json)
	{
		if ( json != null && json.Length > 0 )
		{
			var comment = new VeldaNixPublisher.Comment(json);
			if( ReceivedCommentInPublishing != null ){
				ReceivedCommentInPublishing(comment);
			}
		}
	}
	
	void VeldaNixDidReceiveCommentWhileDisconnectedInPublishing(string json)
	{
		if ( json != null && json.Length > 0 )
		{
			var comment = new VeldaNixPublisher.Comment(json);
			if( ReceivedCommentWhileDisconnectedInPublishing != null ){
				ReceivedCommentWhileDisconnectedInPublishing(comment);
			}
		}
	}
	
	void VeldaNixPublisherDidPostBroadcasterComment(string json)
	{
		if( json != null && json.Length > 0 ){
			VeldaNixDidFailWithError(json);
		}else if( PostedBroadcasterComment != null ){
			PostedBroadcasterComment();
		}
	}

	void VeldaNixDidFinishAuthentication(string json)
	{
		if ( json != null && json.Length > 0 )
		{
			Dictionary<string,object> dictionary = VeldaNixMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if ( dictionary != null )
			{
				var user = new User(dictionary);
				if( FinishedAuthentication != null ){
					FinishedAuthentication(user);
				}
			}
		}
	}
	
	#endregion
	
	#region Events Housekeeping
	private void RemoveAllEvents()
	{
		if (FailedError != null) {
			foreach (FailedErrorDelegate d in FailedError.GetInvocationList()) {
				FailedError -= d;
			}
		}
		if (WillOpenView != null) {
			foreach (WillOpenViewDelegate d in WillOpenView.GetInvocationList()) {
				WillOpenView -= d;
			}
		}
		if (OpenedView != null) {
			foreach (OpenedViewDelegate d in OpenedView.GetInvocationList()) {
				OpenedView -= d;
			}
		}
		if (WillCloseView != null) {
			foreach (WillCloseViewDelegate d in WillCloseView.GetInvocationList()) {
				WillCloseView -= d;
			}
		}
		if (ClosedView != null) {
			foreach (ClosedViewDelegate d in ClosedView.GetInvocationList()) {
				ClosedView -= d;
			}
		}
		
		if (WillOpenChildView != null) {
			foreach (WillOpenChildViewDelegate d in WillOpenChildView.GetInvocationList()) {
				WillOpenChildView -= d;
			}
		}
		if (OpenedChildView != null) {
			foreach (OpenedChildViewDelegate d in OpenedChildView.GetInvocationList()) {
				OpenedChildView -= d;
			}
		}
		if (WillChangeSizeChildView != null) {
			foreach (WillChangeSizeChildViewDelegate d in WillChangeSizeChildView.GetInvocationList()) {
				WillChangeSizeChildView -= d;
			}
		}
		if (ChangedSizeChildView != null) {
			foreach (ChangedSizeChildViewDelegate d in ChangedSizeChildView.GetInvocationList()) {
				ChangedSizeChildView -= d;
			}
		}
		if (WillCloseChildView != null) {
			foreach (WillCloseChildViewDelegate d in WillCloseChildView.GetInvocationList()) {
				WillCloseChildView -= d;
			}
		}
		if (ClosedChildView != null) {
			foreach (ClosedChildViewDelegate d in ClosedChildView.GetInvocationList()) {
				ClosedChildView -= d;
			}
		}
		
		if (StartedRecording != null) {
			foreach (StartedRecordingDelegate d in StartedRecording.GetInvocationList()) {
				StartedRecording -= d;
			}
		}
		if (StoppedRecording != null) {
			foreach (StoppedRecordingDelegate d in StoppedRecording.GetInvocationList()) {
				StoppedRecording -= d;
			}
		}
		if (PausedRecording != null) {
			foreach (PausedRecordingDelegate d in PausedRecording.GetInvocationList()) {
				PausedRecording -= d;
			}
		}
		if (ResumedRecording != null) {
			foreach (ResumedRecordingDelegate d in ResumedRecording.GetInvocationList()) {
				ResumedRecording -= d;
			}
		}

		if (StartedUploading != null) {
			foreach (StartedUploadingDelegate d in StartedUploading.GetInvocationList()) {
				StartedUploading -= d;
			}
		}
		if (FinishedUploading != null) {
			foreach (FinishedUploadingDelegate d in FinishedUploading.GetInvocationList()) {
				FinishedUploading -= d;
			}
		}
		if (ProgressUploading != null) {
			foreach (ProgressUploadingDelegate d in ProgressUploading.GetInvocationList()) {
				ProgressUploading -= d;
			}
		}

		if (CameraStartedSession != null) {
			foreach (CameraStartedSessionDelegate d in CameraStartedSession.GetInvocationList()) {
				CameraStartedSession -= d;
			}
		}
		if (CameraStoppedSession != null) {
			foreach (CameraStoppedSessionDelegate d in CameraStoppedSession.GetInvocationList()) {
				CameraStoppedSession -= d;
			}
		}
		
		if (ReadyForPublishing != null) {
			foreach (ReadyForPublishingDelegate d in ReadyForPublishing.GetInvocationList()) {
				ReadyForPublishing -= d;
			}
		}
		if (StartedPublishing != null) {
			foreach (StartedPublishingDelegate d in StartedPublishing.GetInvocationList()) {
				StartedPublishing -= d;
			}
		}
		if (StoppedPublishing != null) {
			foreach (StoppedPublishingDelegate d in StoppedPublishing.GetInvocationList()) {
				StoppedPublishing -= d;
			}
		}
		if (PausedPublishing != null) {
			foreach (PausedPublishingDelegate d in PausedPublishing.GetInvocationList()) {
				PausedPublishing -= d;
			}
		}
		if (BeginWaitingForPublishing != null) {
			foreach (BeginWaitingForPublishingDelegate d in BeginWaitingForPublishing.GetInvocationList()) {
				BeginWaitingForPublishing -= d;
			}
		}
		if (UpdateProgramStatistics != null) {
			foreach (UpdateProgramStatisticsDelegate d in UpdateProgramStatistics.GetInvocationList()) {
				UpdateProgramStatistics -= d;
			}
		}
		if (UpdatePublishTimes != null) {
			foreach (UpdatePublishTimesDelegate d in UpdatePublishTimes.GetInvocationList()) {
				UpdatePublishTimes -= d;
			}
		}
		if (ReceivedCommentInPublishing != null) {
			foreach (ReceivedCommentInPublishingDelegate d in ReceivedCommentInPublishing.GetInvocationList()) {
				ReceivedCommentInPublishing -= d;
			}
		}
		if (ReceivedCommentWhileDisconnectedInPublishing != null) {
			foreach (ReceivedCommentWhileDisconnectedInPublishingDelegate d in ReceivedCommentWhileDisconnectedInPublishing.GetInvocationList()) {
				ReceivedCommentWhileDisconnectedInPublishing -= d;
			}
		}
		if (PostedBroadcasterComment != null) {
			foreach (PostedBroadcasterCommentDelegate d in PostedBroadcasterComment.GetInvocationList()) {
				PostedBroadcasterComment -= d;
			}
		}
		if (FinishedAuthentication != null) {
			foreach (FinishedAuthenticationDelegate d in FinishedAuthentication.GetInvocationList()) {
				FinishedAuthentication -= d;
			}
		}
	}
	#endregion
	
	#region MonoBehaviour
	
	void Awake()
	{
		SetupAudio();
		if (this != SharedInstance)
		{
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad( gameObject );
		
		if (implementation == null) {
			configurationMode = ConfigurationMode.Release;
			if (VeldaNixImplementationAndroid.CanBeEnabled ()) {
				implementation = new VeldaNixImplementationAndroid (clientId, clientSecret, configurationMode);
			} else {
				implementation = new Implementation ();
			}
		}
		
		if (!IsEnabled) {
			Debug.Log ("VeldaNix is not enabled.");
		}
	}
	
	void OnApplicationQuit()
	{
		RemoveAllEvents();
		instance = null;
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
		if ( pauseStatus )
		{
			implementation.OnPause();
			ActivateAudio(false);
		}
		else
		{
			implementation.OnResume();
		}
	}
	
	void Start()
	{
		SetupVideo();
		SetupAudio();
	}
	
	IEnumerator RecordRendering()
	{
		while (true) {
			yield return new WaitForEndOfFrame();
			OnEndDraw ();
		}
	}
	
	IEnumerator RecordRenderingOneShot()
	{
		yield return new WaitForEndOfFrame();
		OnEndDraw ();
	}
	
	void OnEndDraw()
	{
		implementation.OnEndDraw();
	}
	
	// Update is called once per frame
	int previousWidth;
	int previousHeight;
	void Update()
	{
		if ( Screen.width != previousWidth ||
			 Screen.height != previousHeight )
		{
			implementation.OnScreenSizeChange( Screen.width, Screen.height );
		}
		previousWidth = Screen.width;
		previousHeight = Screen.height;
	}
	
	void SetupAudio()
	{
		var audio = (VeldaNixAudioAndroid)FindObjectOfType(typeof(VeldaNixAudioAndroid));
		if (audio == null) {
			var listener = (AudioListener)FindObjectOfType (typeof(AudioListener));
			if (listener != null) {
				var gameObject = listener.gameObject;
				gameObject.AddComponent<VeldaNixAudioAndroid> ();
			}
		}
	}
	
	void ActivateAudio( bool active )
	{
		var audio = (VeldaNixAudioAndroid)FindObjectOfType(typeof(VeldaNixAudioAndroid));
		if ( audio != null ) {
			audio.active = active;
		}
	}
	
	void SetupVideo()
	{
		StartCoroutine (RecordRenderingOneShot ());
	}
	
	void ActivateVideo( bool active )
	{
		if ( active ) {
			if ( renderCoroutine == null ) {
				renderCoroutine = StartCoroutine (RecordRendering ());
			}
		}
		else {
			if ( renderCoroutine != null ) {
				StopCoroutine (renderCoroutine);
				renderCoroutine = null;
			}
		}
	}
	
	#endregion
}
