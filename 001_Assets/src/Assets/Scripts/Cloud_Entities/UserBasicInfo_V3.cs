/*
 * Holds a player's basic save state: magic gem counts, action points (AP) that regenerate over
 * time, the login streak, one-day boosts, 64 packed event flags and some UI settings, including
 * where the banner ad sits. AP is stored only as a value plus the time it was set. CurrentAP and
 * ApTimer work out the live value from the time elapsed on ClientTime, and MaxAP is cached from
 * the count of cleared Normal chapters until Refresh clears the cache. The constructor sets
 * defaults, and Deserialize overwrites most fields from SerializedSaveData, converting millisecond
 * Unix timestamps. Setting BannerView moves the UI at once, so it needs the named scene objects to
 * exist.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using KiiCorp.Cloud.Unity;
using Priratix;


namespace Forest
{

public class UserBasicInfo
{
    #region 定数

    /// <summary>
    /// MaxAP is DefaultMaxAp plus MaxApSteps for each cleared Normal chapter; for example, 3
    /// chapters give 3 * 5 + 50 = 65. ApHealSpan is the number of minutes per regenerated AP point.
    /// </summary>
    public const int DefaultMaxAp = 50;
    public const int MaxApSteps = 5;
    public const int ApHealSpan = 5;
    /// <summary>
    /// 64 flags fit exactly into the two 32-bit ints that the constructor allocates.
    /// </summary>
    public const int NumberOfEventFlags = 64;

    #endregion

    #region フィールド

    /// <summary>
    /// プレイヤーID
    /// </summary>
    [DebugEntity(Caption = "プレイヤーID", Order = 10)]
    public string PlayerID { get { return playerID; } set { playerID = value; } }
    private string playerID;

    /// <summary>
    /// データ生成日時
    /// </summary>
    [DebugEntity(Caption = "生成日時", Order = 20)]
    public DateTime TimeStamp { get { return timestamp; } set { timestamp = value; } }
    private DateTime timestamp;

    /// <summary>
    /// 魔法石の数
    /// </summary>
    [DebugEntity(Caption = "魔法石", Order = 100, Separate = true)]
    public int NumberOfMagicJems { get { return giftJems + purchasedJems; } }
    /// <summary>
    /// プレゼント魔法石
    /// </summary>
    [DebugEntity(Caption = "獲得魔法石", Order = 110)]
    public int NumberOfGiftJems { get { return giftJems; } set { giftJems = value; } }
    private int giftJems;
    /// <summary>
    /// 購入魔法石
    /// </summary>
    [DebugEntity(Caption = "購入魔法石", Order = 120)]
    public int NumberOfPurchasedJems { get { return purchasedJems; } set { purchasedJems = value; } }
    private int purchasedJems;

	/// <summary>
	/// AP
	/// </summary>
    [DebugEntity(Caption = "最大AP", Order = 200, Separate = true)]
    public int MaxAP
    {
        get
        {
            // A value of zero or less means the cache is not set; Refresh writes 0 to force a
            // recount, so clearing a chapter does not raise MaxAP until Refresh runs.
            if (this.maxApCache <= 0)
            {
                var clearedChapters = UserDataManager.Instance.StageClearInfos.CountClearedChapters(Difficulty.Normal);
                this.maxApCache = clearedChapters * MaxApSteps + DefaultMaxAp;
            }

            return this.maxApCache;
        }
    }

    /// <summary>
    /// AP is a snapshot, and regeneration is computed on each read from the time since
    /// apLastUpdateTime.
    /// </summary>
    private int apAtLastUpdate;
    private DateTime apLastUpdateTime;
    [DebugEntity(Caption = "カレントAP", Order = 210)]
    public int CurrentAP
    {
        get
        {
            var diff = (ClientTime.Now - this.apLastUpdateTime);
            // The seconds are cast and then divided, so only whole minutes count; for example, 14
            // minutes gives 14 / 5 = 2 steps. This gives the same step count as ApTimer's seconds
            // / 300.
            int totalMinutes = (int)diff.TotalSeconds / 60;
            int elapsedSteps = totalMinutes / ApHealSpan;

            // AP above the maximum, which the setter allows up to 2 * MaxAP, is returned unchanged
            // and does not regenerate. For example, a stored 70 with MaxAP 50 reads as 70.
            if (this.apAtLastUpdate >= this.MaxAP)
                return this.apAtLastUpdate;
            // For example, a stored 10 after 23 minutes gives 4 steps, so 14 is returned, and the
            // clamp stops regeneration at MaxAP.
            return Utility.Clamp(this.apAtLastUpdate + elapsedSteps, 0, this.MaxAP);
        }

        set
        {
            // ApTimer is read before the snapshot is overwritten, so the seconds left in the
            // current heal cycle survive the change.
            int lastAp = this.ApTimer;
            this.apAtLastUpdate = Utility.Clamp(value, 0, this.MaxAP * 2);
            // A timer of 0 means AP was at or above the maximum, so the regeneration clock starts
            // fresh from now.
            if (lastAp <= 0)
            {   // タイマーが最後に進んでいた
                this.apLastUpdateTime = ClientTime.Now;
            }
            else
            {
                // This backdates the timestamp to keep the partial cycle. For example, with 120
                // seconds remaining, the time is set 300 - 120 = 180 seconds ago, so the next
                // point still arrives in 120 seconds. Full cycles already elapsed are not kept, so
                // callers pass the full new value.
                this.apLastUpdateTime = ClientTime.Now - TimeSpan.FromSeconds((ApHealSpan * 60) - lastAp);
            }
        }
    }

    [DebugEntity(Caption = "AP回復残り時間", Order = 220)]
    public int ApTimer
    {
        get
        {
            var diff = (ClientTime.Now - this.apLastUpdateTime);
            int totalSeconds = (int)diff.TotalSeconds;
            // This counts whole 300-second heal cycles since the snapshot to tell whether AP has
            // already reached the maximum.
            int steps = totalSeconds / (ApHealSpan * 60);
			int currentAp = this.apAtLastUpdate + steps;
            if (this.MaxAP <= currentAp)
                return 0;
            // This gives the seconds until the next point. For example, 430 seconds elapsed gives
            // 300 - 430 % 300 = 170.
            return ApHealSpan * 60 - (int)diff.TotalSeconds % (ApHealSpan * 60);
        }
    }


	/// <summary>
	/// 最大AP
	/// </summary>
	private int maxApCache = 0;

    /// <summary>
    /// 連続ログイン開始日
    /// </summary>
    [DebugEntity(Caption = "連続ログイン開始", Order = 240, Separate = true)]
    public DateTime LoginSeriesBeginTime { get { return this.loginSeriesBeginTime; } private set { this.loginSeriesBeginTime = value; } }
    private DateTime loginSeriesBeginTime;

    /// <summary>
    /// 最後にログインした日時
    /// </summary>
    [DebugEntity(Caption = "最終ログイン日時", Order = 250)]
	public DateTime LastLoginTime { get { return this.lastLoginTime; } private set { this.lastLoginTime = value; } }
	private DateTime lastLoginTime;

    /// <summary>
    /// 連続ログイン日数
    /// </summary>
    [DebugEntity(Caption = "連続ログイン日数", Order = 260)]
	public int LoginCount { get { return this.lastLoginTime.CountDaySpan(this.loginSeriesBeginTime) + 1; } }

    /// <summary>
    /// APのコストが半分になっているかどうか
    /// </summary>
    [DebugEntity(Caption = "APコスト半減", Order = 265)]
    public bool ApCostCutIsEnabled
    {
        get
        {
            var beginTime = this.apCostCutBeginTime;
            // A null start time means the half-cost effect was never started.
            if (beginTime == null)
                return false;

            var elapsedTime = ClientTime.Now.CountDaySpan(this.apCostCutBeginTime.Value);
            // The check is true only when CountDaySpan reports zero days between the start time
            // and now.
            return elapsedTime == 0;
        }
    }

    /// <summary>
    /// APのコストが半分になり始めた日時
    /// </summary>
    [DebugEntity(Caption = "APコスト半減開始", Order = 266)]
    public DateTime? ApCostCutBeginTime { get { return this.apCostCutBeginTime; } set { this.apCostCutBeginTime = value; } }
    private DateTime? apCostCutBeginTime;

    /// <summary>
    /// ログインボーナスによるEXPブースト状態かどうか
    /// </summary>
    [DebugEntity(Caption = "ログボEXPブースト", Order = 270)]
    public bool LoginBonusExpBoostIsEnabled
    {
        get
        {
            var beginTime = this.bonusBoostBeginTime;
            if (beginTime == null)
                return false;

            var elapsedTime = ClientTime.Now.CountDaySpan(this.bonusBoostBeginTime.Value);
            // This uses the same rule as ApCostCutIsEnabled: it is on only while CountDaySpan from
            // the start time is zero.
            return elapsedTime == 0;
        }
    }

    /// <summary>
    /// ログインボーナスによるEXPブースト状態になった日時
    /// </summary>
    [DebugEntity(Caption = "ログボEXPブースト開始", Order = 271)]
    public DateTime? BonusExpBoostBeginTime { get { return this.bonusBoostBeginTime; } set { this.bonusBoostBeginTime = value; } }
    private DateTime? bonusBoostBeginTime;

    [DebugEntity(Caption = "ポスト", Order = 299)]
    public int PostedLoginBonus
    {
        get
        {
            return this.loginBonus;
        }
        set
        {
            this.loginBonus = value;
        }
    }
    private int loginBonus;


    [DebugEntity(Caption = "カレントパーティID", Order = 300, Separate = true)]
    public int CurrentPartyID { get { return currentPartyID; } set { currentPartyID = value; } }
    int currentPartyID;

    [DebugEntity(Caption = "ミュート", Order = 410)]
    public bool Mute { get { return this.mute; } set { this.mute = value; } }
    bool mute;

    /// <summary>
    /// 無料ガチャ終了フラグ
    /// </summary>
    [DebugEntity(Caption = "フリーガチャ終了", Order = 411)]
    public bool FreeGachaIsDone { get { return this.freeGachaEnd; } set { this.freeGachaEnd = value; } }
    bool freeGachaEnd;

    /// <summary>
    /// イベントフラグ群
    /// </summary>
    int[] eventFlags;

    [DebugEntity(Caption = "バナー表示", Order = 600)]
	public bool BannerView 
    {
		get{
			// When GetAlreadyOwnedPoff returns true, the getter reports false whatever bannerView
			// holds.
			if(UserDataManager.Instance.GetAlreadyOwnedPoff()){
				return false;
			}
			return bannerView;
		}
		set{
	        // Each set looks up "AdsManager" and "BannerMask" by name. If either is absent,
	        // GameObject.Find returns null and the next member access throws
	        // NullReferenceException.
	        RectTransform rect = GlobalView.Instance.UIRoot.GetComponent<RectTransform> ();
			GameObject adsManager = GameObject.Find("AdsManager");
			UnityEngine.UI.Image mask = GameObject.Find("BannerMask").GetComponent<Image>();
			AdsManager ads = adsManager.GetComponent<AdsManager>();
			bannerView = value;
			// When the banner is hidden, the UI root's offsets and size delta go back to zero,
			// restoring the full canvas layout.
			if(!bannerView){
				ads.HideBanner();
				mask.enabled = false;
				rect.localPosition = new Vector3(0f, 0f, 0f);
				rect.anchoredPosition = new Vector2(0f, 0f);
				rect.sizeDelta = new Vector2(0f, 0f);
			}
			else{
				ads.ShowBanner();
				mask.enabled = true;
				
				// UIの上下に黒背景があるかどうか確認
				float topMargin = 0;
				// A GUI camera viewport shorter than the screen leaves bars above and below.
				// topMargin is the pixel height of one bar; for example, with a height of 1920 and
				// a rect height of 0.9, it is 1920 * 0.1 / 2 = 96.
				if(GlobalView.Instance.GUICamera.rect.height < 1f){
					topMargin = Screen.height * (1f - GlobalView.Instance.GUICamera.rect.height) / 2;
				}
				// If the banner fits inside a bar, the UI keeps its full size and the mask
				// collapses to zero height.
				if(AdvertisementSize.y < topMargin){
					// ある場合はバナー型広告はUIの後ろに配置
					rect.localPosition = new Vector3(0f, 0f, 0f);
					rect.anchoredPosition = new Vector2(0f, 0f);
					rect.sizeDelta = new Vector2(0f, 0f);
					RectTransform maskRect = mask.GetComponent<RectTransform>();
					maskRect.sizeDelta = new Vector2(maskRect.sizeDelta.x, 0);
				}else{
					// なければ下に配置してUIを配置
					CanvasScaler canvasScaler = GlobalView.Instance.GUICanvas.GetComponent<CanvasScaler>();
					// This converts the pixels the banner overlaps into canvas reference units.
					// For example, with a width of 1080 the banner is 168.75 px; with no margin, a
					// height of 1920 and a reference height of 1280, diff = 168.75 / 1920 * 1280 =
					// 112.5.
					float diff = (AdvertisementSize.y-topMargin)/Screen.height*canvasScaler.referenceResolution.y;
					rect.localPosition = new Vector3 (0f,       -diff/2, 0f);
					rect.anchoredPosition = new Vector2(0f,     -diff/2);
					// Shrinking the root by diff and shifting it by half of diff frees a strip
					// diff units high, and the mask below is sized to fill it.
					rect.sizeDelta = new Vector2(0f,            -diff);
					RectTransform maskRect = mask.GetComponent<RectTransform>();
					Vector2 maskSize = maskRect.sizeDelta;
					maskSize.y = diff;
					maskRect.sizeDelta = maskSize;
				}
			}
		}
	}
	bool bannerView = true; // バナー型広告表示
	
    [DebugEntity(Caption = "バナー高さ", Order = 601)]
	private Vector2 AdvertisementSize{
		get{
			// The banner height keeps a 320:50 aspect ratio at the screen's full width; for
			// example, a width of 1080 gives 168.75.
			return new Vector2 (Screen.width, Screen.width * 50f / 320f);
		}
	}
	
	[DebugEntity(Caption = "チャプタースクロール位置", Order = 602)]
	public float ChapterScrollPos
	{
		get
		{
			return this.chapterScrollPos;
		}
		set
		{
			this.chapterScrollPos = value;
		}
    }
	float chapterScrollPos = 1f; // チャプタースクロール位置(操作するまでは初期値を指定)

	#endregion

    readonly int[] jemCountTable = new int[]
	{
		1, 1, 2, 2, 2, 3, 3, 3
	};
	#region 生成・終了

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public UserBasicInfo()
    {
        this.playerID = "???????";
        this.timestamp = ClientTime.Now;
        this.giftJems = 0;
        this.purchasedJems = 0;
        // AP starts at 0 with the clock at creation, so it regenerates from the moment the object
        // is made.
        this.apLastUpdateTime = ClientTime.Now;
        this.apAtLastUpdate = 0;
        this.currentPartyID = 0;
        this.lastLoginTime = ClientTime.Now;
        this.loginSeriesBeginTime = ClientTime.Now;
        this.loginBonus = 0;
        // This makes two words, one for each 32 flags, which Get and SetEventFlag index into.
        this.eventFlags = new int[2];
        this.apCostCutBeginTime = null;
        this.bonusBoostBeginTime = null;
        this.bannerView = true;
        this.freeGachaEnd = false;
        this.chapterScrollPos = 1f;
        this.mute = false;
    }

    /// <summary>
    /// データの取得を行う
    /// </summary>
    public void Deserialize(SerializedSaveData saveData)
    {
        this.playerID = saveData.playerID;
        // Save data keeps times as millisecond Unix timestamps, which are converted here.
        this.timestamp = saveData.timestamp.CreateFromMillisecondUnixTimestamp();
        this.giftJems = saveData.giftJems;
        this.purchasedJems = saveData.purchasedJems;
        this.apLastUpdateTime = saveData.apLastUpdateTime.CreateFromMillisecondUnixTimestamp();
        this.apAtLastUpdate = saveData.apAtLastUpdate;
        this.lastLoginTime = saveData.lastLoginTime.CreateFromMillisecondUnixTimestamp();
        this.loginSeriesBeginTime = saveData.loginSeriesBeginTime.CreateFromMillisecondUnixTimestamp();
        this.loginBonus = saveData.loginBonus;
        // The save data's own array is assigned, not a new one. If it has fewer than two elements,
        // flag access past its end throws.
        this.eventFlags = saveData.eventFlags;
        this.apCostCutBeginTime = saveData.apCostCutBeginTime.CreateFromNullableMillisecondUnixTimestamp();
        this.bonusBoostBeginTime = saveData.bonusBoostBeginTime.CreateFromNullableMillisecondUnixTimestamp();
        this.freeGachaEnd = saveData.freeGachaEnd;
        // This writes the field, not the property, so loading does not trigger the banner layout
        // code.
        this.bannerView = saveData.bannerView;
        
    }

    #endregion


    #region ファンクション

    /// <summary>
    /// イベントフラグの取得
    /// </summary>
    public bool GetEventFlag(EventFlags index)
    {
        int wordNo = (int)index / 32;
		// For example, flag 37 maps to word 1 with mask 1 << 5 = 32.
		int mask = 1 << ((int)index % 32);

		int flag = this.eventFlags[wordNo];

		return (flag & mask) != 0;
    }

    /// <summary>
    /// イベントフラグの設定
    /// </summary>
    /// <remarks>
    /// セッターでは詰まるのでメソッドにしている。
    /// </remarks>
    public void SetEventFlag(EventFlags index, bool value)
    {
        int wordNo = (int)index / 32;
        int mask = 1 << ((int)index % 32);

        int flag = this.eventFlags[wordNo];
        // The bit is cleared first so that a false value actually turns it off, and a true value
        // sets it again.
        flag &= ~mask;
        if (value)
        {
            flag |= mask;
        }
        this.eventFlags[wordNo] = flag;
    }

    /// <summary>
    /// イベントフラグの全消去
    /// </summary>
    public void ClearEventFlags()
    {
        for (int i = 0; i < this.eventFlags.Length; ++i)
        {
            this.eventFlags[i] = 0;
        }
    }

    /// <summary>
    /// 全イベントフラグを取得する
    /// </summary>
    public int[] AllEventFlags
    {
        get
        {
            // This returns the live array, so writes through it change the flags directly.
            return this.eventFlags;
        }

        set
        {
            this.eventFlags = value;
        }
    }

	/// <summary>
	/// ログイン日数に応じたログインボーナスの魔法石の数を取得する
	/// </summary>
    public int GetLoginBonusJemCount(int dayIndex)
	{
        // The table has 8 entries, so dayIndex must be between 0 and 7; any other value throws
        // IndexOutOfRangeException.
        return jemCountTable[dayIndex];
	}


	/// <summary>
	/// ステータスのキャッシュを更新する
	/// </summary>
	[DebugEntity(Caption = "リフレッシュ", Order = 1000, Separate = true)]
    public void Refresh()
    {
		// This clears only the MaxAP cache, and the next MaxAP read recounts the cleared chapters.
		this.maxApCache = 0;
    }

    #endregion

    #region デバッグ用変数

    public override string ToString()
    {
        return this.GetType().Name;
    }

    #endregion
}

}  // end of namespace
