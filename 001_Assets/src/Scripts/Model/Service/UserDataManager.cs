using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Forest
{
	/// <summary>
	/// ユーザーデータ (サーバーが持つ基本情報, ユニット, クリア情報と, 端末に保存するパーティ).
	/// </summary>
	public class UserDataManager
	{
		/// <summary>
		/// バナー広告削除を購入済みかを記録する PlayerPrefs のキー.
		/// </summary>
		public const string AlreadyOwnedPoffKey = "alreadyOwnedPoff";

		/// <summary>
		/// パーティの数 (Party.NumberOfParties).
		/// </summary>
		public const int NumberOfParties = 5;

		private static UserDataManager instance;

		/// <summary>
		/// インスタンスを取得する.
		/// </summary>
		public static UserDataManager Instance
		{
			get { return instance ?? (instance = new UserDataManager()); }
		}

		private UserDataManager()
		{
			Initialize();
		}

		public UserBasicInfo BasicInfo { get; private set; }

		public Dictionary<string, UnitInfo> Units { get; private set; }

		public Dictionary<string, StageClearInfo> StageClearInfos { get; private set; }

		public List<PartyInfo> Parties { get; private set; }

		/// <summary>
		/// 空のデータにする.
		/// </summary>
		public void Initialize()
		{
			BasicInfo = new UserBasicInfo();
			Units = new Dictionary<string, UnitInfo>();
			StageClearInfos = new Dictionary<string, StageClearInfo>();
			Parties = Enumerable.Range(0, NumberOfParties).Select(i => new PartyInfo()).ToList();
		}

		/// <summary>
		/// サーバーから送られてきたユーザーデータを反映する.
		/// </summary>
		public void Deserialize(SerializedSaveData data)
		{
			BasicInfo.Deserialize(data);
			BasicInfo.Refresh();

			Units = new Dictionary<string, UnitInfo>();
			foreach (var unitData in data.units ?? new List<SerializedUnitInfo>())
			{
				var unit = new UnitInfo(unitData.symbol);
				unit.Deserialize(unitData);
				Units.Add(unit.Symbol, unit);
			}

			StageClearInfos = new Dictionary<string, StageClearInfo>();
			foreach (var clearData in data.stageClearInfos ?? new List<StageClearInfo_V1>())
			{
				var info = new StageClearInfo(clearData.symbol);
				for (int i = 0; i < clearData.levelClearInfoTable.Length; ++i)
				{
					var level = clearData.levelClearInfoTable[i];
					info.SetLevelClearInfo((Difficulty)i, new LevelClearInfo { TryCount = level.tryCount, ClearCount = level.clearCount, StarMask = level.starMask });
				}
				StageClearInfos.Add(info.Symbol, info);
			}
		}

		/// <summary>
		/// バナー広告削除を購入済みかどうか.
		/// </summary>
		public bool GetAlreadyOwnedPoff()
		{
			return PlayerPrefs.GetInt(AlreadyOwnedPoffKey, 0) == 1;
		}

		/// <summary>
		/// バナー広告削除の購入を記録する.
		/// </summary>
		public void SetAlreadyOwnedPoff()
		{
			PlayerPrefs.SetInt(AlreadyOwnedPoffKey, 1);
			PlayerPrefs.Save();
		}
	}
}
