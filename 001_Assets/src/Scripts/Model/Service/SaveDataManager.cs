using System.Collections.Generic;
using System.Linq;
using LitJson;
using Priratix;
using UnityEngine;

namespace Forest
{
	/// <summary>
	/// 端末に保存するデータ (SaveData_V5: チャプターのスクロール位置, ミュート, パーティ, カレントパーティ).
	/// PlayerPrefs のキー saveData に JSON で置く. 古い形式 (V1 から V4) は読み込み時に V5 へ移行する.
	/// </summary>
	public class SaveDataManager
	{
		/// <summary>
		/// 保存先の PlayerPrefs のキー.
		/// </summary>
		public const string SaveDataKey = "saveData";

		/// <summary>
		/// 現在の形式のバージョン.
		/// </summary>
		public const int CurrentVersion = 5;

		private static SaveDataManager instance;

		/// <summary>
		/// インスタンスを取得する.
		/// </summary>
		public static SaveDataManager Instance
		{
			get { return instance ?? (instance = new SaveDataManager()); }
		}

		/// <summary>
		/// 新しいユーザーのために保存データを消す.
		/// </summary>
		public void Initialize()
		{
			PlayerPrefs.DeleteKey(SaveDataKey);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// 保存データを読み込んで UserDataManager に反映する.
		/// </summary>
		public IAction Load()
		{
			var json = PlayerPrefs.GetString(SaveDataKey, string.Empty);
			if (!string.IsNullOrEmpty(json))
			{
				Apply(Migrate(json));
			}
			return Nop.Instance;
		}

		/// <summary>
		/// UserDataManager の内容を保存する.
		/// </summary>
		public IAction Save()
		{
			var manager = UserDataManager.Instance;
			var data = new SaveData_V5();
			data.version = CurrentVersion;
			data.chapterScrollPos = manager.BasicInfo.ChapterScrollPos;
			data.mute = manager.BasicInfo.Mute;
			data.currentPartyID = manager.BasicInfo.CurrentPartyID;
			data.parties = manager.Parties.Select(p => new PartyInfo_V1 { members = p.Members.ToArray() }).ToList();
			PlayerPrefs.SetString(SaveDataKey, JsonMapper.ToJson(data));
			PlayerPrefs.Save();
			return Nop.Instance;
		}

		/// <summary>
		/// どの版の保存データも V5 にする.
		/// </summary>
		public static SaveData_V5 Migrate(string json)
		{
			var root = JsonMapper.ToObject(json);
			int version = root.ContainsKey("version") ? (int)root["version"] : 1;
			switch (version)
			{
			case 1:
				return new SaveData_V5(new SaveData_V4(new SaveData_V3(new SaveData_V2(JsonMapper.ToObject<SaveData_V1>(json)))));
			case 2:
				return new SaveData_V5(new SaveData_V4(new SaveData_V3(JsonMapper.ToObject<SaveData_V2>(json))));
			case 3:
				return new SaveData_V5(new SaveData_V4(JsonMapper.ToObject<SaveData_V3>(json)));
			case 4:
				return new SaveData_V5(JsonMapper.ToObject<SaveData_V4>(json));
			default:
				return JsonMapper.ToObject<SaveData_V5>(json);
			}
		}

		private static void Apply(SaveData_V5 data)
		{
			var manager = UserDataManager.Instance;
			manager.BasicInfo.ChapterScrollPos = data.chapterScrollPos;
			manager.BasicInfo.Mute = data.mute;
			manager.BasicInfo.CurrentPartyID = data.currentPartyID;
			if (data.parties != null)
			{
				for (int i = 0; i < data.parties.Count && i < manager.Parties.Count; ++i)
				{
					manager.Parties[i].Members = data.parties[i].members;
				}
			}
		}
	}
}
