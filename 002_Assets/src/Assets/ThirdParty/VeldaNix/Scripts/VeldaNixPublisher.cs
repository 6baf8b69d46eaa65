using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;



public abstract class VeldaNixPublisher {
	public enum CameraMode {
		Off,
		CameraOnly,
		MicrophoneOnly,
		CameraAndMicrophone,
	}

	public enum Quality {
		BestAudio,
		BetterAudio,
		Medium,

		BetterVideo = 3,
		BestVideo,
	}

	public class Program {
		public enum PermittedAudience {
			None,
			CommunityMemberOnly,
			VeldaNixUsers,
			
			All = 3,
		}
		
		public class Statistics {
			public int WatchCount;
			public int CommentCount;
			public int TimeshiftReservationCount;

			public Statistics(string json) {
				Dictionary<string, object> dictionary = VeldaNixMiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
				if (dictionary != null) {
					init(dictionary);
				}
			}
			
			public Statistics(Dictionary<string, object> dictionary) {
				init(dictionary);
			}
			
			private void init(Dictionary<string, object> dictionary) {
				WatchCount = (int)(long)dictionary["watch_count"];
				CommentCount = (int)(long)dictionary["comment_count"];
				TimeshiftReservationCount = (int)(long)dictionary["timeshift_reservation_count"];
			}
		}

		public class Community {
			public string CommunityId;
			public string Name;
			public string ThumbnailURL;

			public Community(string json) {
				Debug.Log(json);
				Dictionary<string, object> dictionary = VeldaNixMiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
				if (dictionary != null) {
					init(dictionary);
				}
			}
			
			public Community(Dictionary<string, object> dictionary) {
				init(dictionary);
			}
			
			private void init(Dictionary<string, object> dictionary) {
				CommunityId = (string)dictionary["community_id"];
				Name = (string)dictionary["name"];
				ThumbnailURL = (string)dictionary["thumbnail_url"];
			}
		}
		
		public string ProgramId;
		public string Title;
		public string ProgramDescription;
		public string ThumbnailURL;
		public Statistics ProgramStatistics;
		public Community ProgramCommunity;
		public DateTime BeginDate;
		public DateTime EndDate;
		public double RemainingTime;
		public PermittedAudience ProgramPermittedAudience;
		public bool IsTimeshiftEnabled;
		public string[] Tags;
		public bool IsKaodashi;
		public VeldaNix.User User;
		
		public Program(string json) {
			Dictionary<string, object> dictionary = VeldaNixMiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
			if (dictionary != null) {
				ProgramId = (string)dictionary["program_id"];
				Title = (string)dictionary["title"];
				ProgramDescription = (string)dictionary["program_description"];
				ThumbnailURL = (string)dictionary["thumbnail_url"];
				
				Dictionary<string, object> statistics = dictionary["statistics"] as Dictionary<string, object>;
				if (statistics != null) {
					ProgramStatistics = new Statistics(statistics);
				}
				
				Dictionary<string, object> community = dictionary["community"] as Dictionary<string, object>;
				if (community != null) {
					ProgramCommunity = new Community(community);
				}
				
				BeginDate = new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds((long)dictionary["begin_date"]).ToLocalTime();
				EndDate = new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds((long)dictionary["end_date"]).ToLocalTime();
				RemainingTime = (long)dictionary["remaining_time"];
				ProgramPermittedAudience = (PermittedAudience)(long)dictionary["permitted_audience"];
				IsTimeshiftEnabled = (bool)dictionary["is_timeshift_enabled"];
				
				IList tags = (IList)dictionary["tags"];
				if (tags != null) {
					Tags = new string[tags.Count];
					for (int i = 0; i < Tags.Length; i++) {
						Tags[i] = (string)tags[i];
					}
				}
				
				IsKaodashi = (bool)dictionary["is_kaodashi"];
				
				Dictionary<string, object> userDictionary = dictionary["user"] as Dictionary<string, object>;
				if (userDictionary != null) {
					User = new VeldaNix.User(userDictionary);
				}
			}
		}
	}

	public class Comment {
		public enum Position {
			Center,
			Top,
			Bottom,
		}

		public enum Size {
			Medium,
			Big,
			Small,
		}
		
		public int Number;
		public Color Color;
		public string Text;
		public Position CommentPosition;
		public Size CommentSize;
		public int VPos;
		public bool IsMine;
		
		public Comment(string json) {
			Dictionary<string, object> dictionary = VeldaNixMiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
			if (dictionary != null) {
				init(dictionary);
			}
		}
		
		public Comment(Dictionary<string, object> dictionary) {
			init(dictionary);
		}
		
		private void init(Dictionary<string, object> dictionary) {
			Number = (int)(long)dictionary["number"];
			Text = (string)dictionary["text"];
			CommentPosition = (Position)(long)dictionary["position"];
			string color = (string)dictionary["color"];
			byte r = byte.Parse(color.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
			byte g = byte.Parse(color.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
			byte b = byte.Parse(color.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
			byte a = byte.Parse(color.Substring(7, 2), System.Globalization.NumberStyles.HexNumber);
			Color = new Color32(r, g, b, a);
			CommentSize = (Size)(long)dictionary["size"];
			VPos = (int)(long)dictionary["vpos"];
			IsMine = (bool)dictionary["is_mine"];
		}
	}
	
	public class VideoCompositionLayout {
		public enum Pattern {
			PortraitCenter = 0,
			LandscapeTopLeft = 1,
			NoWidePlane = 2,
		}
		
		private Pattern layoutPattern;
		private Texture2D backgroundImageTexture;
		private bool enableBackgroundImageAnimation;
		private bool flipY;
		
		public VideoCompositionLayout(Pattern _pattern, Texture2D _backgroundImageTexture, bool _animation, bool _flipY=false) {
			layoutPattern = _pattern;
			backgroundImageTexture = _backgroundImageTexture;
			enableBackgroundImageAnimation = _animation;
			flipY = _flipY;
		}
		
		public Pattern LayoutPattern {
			get { return layoutPattern; }
		}
		
		public Texture2D BackgroundImageTexture {
			get { return backgroundImageTexture; }
		}
		
		public bool EnableBackgroundImageAnimation {
			get { return enableBackgroundImageAnimation; }
		}
		
		public bool FlipY {
			get { return flipY; }
		}
	}
	
    public abstract Quality PublishQuality { get; set; }
    public abstract CameraMode PublishCameraMode { get; set; }
	public abstract float MicrophoneGain { get; set; }
	public abstract float LiveAudioVolume { get; set; }
	public abstract Program PublishProgram { get; }
    public abstract float ElapsedTime { get; }
    public abstract float RemainingTime { get; }
	public abstract List<Comment> LatestComments { get; }
	public abstract bool IsCommentVisible { get; set; }
	public abstract Rect CommentStageRect { get; set; }
    public abstract bool IsPublishing { get; }
	public abstract bool IsPaused { get; }

    public abstract bool StartPublishing();
    public abstract bool StopPublishing();
    public abstract bool PausePublishing();
    public abstract bool RestartPublishing();
	public abstract void PostBroadcasterComment(string comment);
	
	public abstract VideoCompositionLayout PublishVideoCompositionLayout { get; set; }
}



#if UNITY_ANDROID
class VeldaNixPublisherAndroid : VeldaNixPublisher {
	private Program program;
	private AndroidJavaObject publishWrapperObject;
	private VideoCompositionLayout videoCompositionLayout;
	
	public VeldaNixPublisherAndroid(Program program, AndroidJavaObject javaObject) {
		this.program = program;
		this.publishWrapperObject = javaObject;
	}
	
	public override bool IsPublishing { get {
		return publishWrapperObject.Call<bool>("isPublishing");
	} }

	public override bool IsPaused { get {
		return publishWrapperObject.Call<bool>("isPaused");
	} }

	public override Quality PublishQuality {
        get {
            return (Quality)publishWrapperObject.Call<int>("getQuality");
        }
        set {
            publishWrapperObject.Call("setQuality", (int)value);
        }
    }

    public override CameraMode PublishCameraMode {
        get {
            return (CameraMode)publishWrapperObject.Call<int>("getCameraMode");
        }
        set {
            publishWrapperObject.Call("setCameraMode", (int)value);
        }
    }
	public override float MicrophoneGain {
		get {
			return publishWrapperObject.Call<float>("getMicrophoneGain");
		}
		set {
			publishWrapperObject.Call("setMicrophoneGain", value);
		}
	}

	public override float LiveAudioVolume {
		get {
			return publishWrapperObject.Call<float>("getLiveAudioVolume");
		}
		set {
			publishWrapperObject.Call("setLiveAudioVolume", value);
		}
	}

    public override Program PublishProgram {
		get {
			return program;
		}
	}
	
	public override float ElapsedTime { get {
		return publishWrapperObject.Call<float>("getElapsedTime");
	} }

	public override float RemainingTime { get {
		return publishWrapperObject.Call<float>("getRemainingTime");
	} }

	public override bool IsCommentVisible {
		get {
			return publishWrapperObject.Call<bool>("isCommentVisible");
		}
		set {
			publishWrapperObject.Call("setCommentVisible", value);
		}
	}

	public override List<Comment> LatestComments { get {
		string json = publishWrapperObject.Call<string>("getLatestComments");
		if (json != null && json.Length > 0) {
			IList commentList = VeldaNixMiniJSON.Json.Deserialize(json) as IList;
			if (commentList != null) {
				List<Comment> comments = new List<Comment>();
				for (int i = 0; i < commentList.Count; i++) {
					Dictionary<string, object> commentDictionary = commentList[i] as Dictionary<string, object>;
					if (commentDictionary != null) {
						Comment c = new Comment(commentDictionary);
						comments.Add(c);
					}
				}
				
				return comments;
			}
		}
		
		return null;
	} }

	public override Rect CommentStageRect {
		get {
			AndroidJavaObject rect = publishWrapperObject.Call<AndroidJavaObject>("getCommentStageRect");
			return new Rect() {
				x = rect.Get<int>("left"),
				y = rect.Get<int>("top"),
				width = rect.Call<int>("width"),
				height = rect.Call<int>("height"),
			};
		}
		set {
			publishWrapperObject.Call("setCommentStageRect", (int)value.x, (int)value.y, (int)value.width, (int)value.height);
		}
	}

	public override bool StartPublishing() {
		return publishWrapperObject.Call<bool>("startPublishing");
	}

	public override bool StopPublishing() {
		return publishWrapperObject.Call<bool>("stopPublishing");
	}

	public override bool PausePublishing() {
        return publishWrapperObject.Call<bool>("pausePublishing");
    }
	
	public override bool RestartPublishing() {
        return publishWrapperObject.Call<bool>("restartPublishing");
    }
	
	public override void PostBroadcasterComment(string comment) {
		publishWrapperObject.Call("postBroadcasterComment", comment);
	}
	
	public override VideoCompositionLayout PublishVideoCompositionLayout {
		get {
			return videoCompositionLayout;
		}
		set {
			videoCompositionLayout = value;
			if (videoCompositionLayout != null) {
				int pattern = (int)videoCompositionLayout.LayoutPattern;
				int textureId = 0;
				if (videoCompositionLayout.BackgroundImageTexture != null) {
					textureId = videoCompositionLayout.BackgroundImageTexture.GetNativeTextureID();
				}
				bool animation = videoCompositionLayout.EnableBackgroundImageAnimation;
				bool flipY = videoCompositionLayout.FlipY;
				VeldaNixPublisherSetVideoCompositionLayout(true, pattern, textureId, animation, flipY);
			} else {
				VeldaNixPublisherSetVideoCompositionLayout(false, 0, 0, false, false);
			}
		}
	}
	
	private void VeldaNixPublisherSetVideoCompositionLayout(bool enable, int pattern, int textureId, bool animation, bool flipY) {
		publishWrapperObject.Call("setVideoCompositionLayout", enable, pattern, textureId, animation, flipY);
	}
}
#endif
