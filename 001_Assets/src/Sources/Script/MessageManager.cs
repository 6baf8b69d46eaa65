using System.Collections.Generic;
using Priratix;
using UnityEngine;

namespace Forest
{
	/// <summary>
	/// 各メッセージシートをまとめて保持する.
	/// </summary>
	public class MessageManager
	{
		/// <summary>
		/// 色テーブルのアセットバンドル名.
		/// </summary>
		public const string ColorTableAssetBundleName = "message/color";

		/// <summary>
		/// 色テーブルのアセット名.
		/// </summary>
		public const string ColorTableAssetName = "color_table";

		private static MessageManager instance;

		/// <summary>メッセージを読み込むシーン.</summary>
		private Scene owner;

		/// <summary>全シートのメッセージ (ラベル/メッセージ).</summary>
		private Dictionary<string, Message> messages = new Dictionary<string, Message>();

		private MessageManager()
		{
			Messages = new MessageCollection(messages);
		}

		/// <summary>
		/// インスタンスを取得する.
		/// </summary>
		public static MessageManager Instance
		{
			get { return instance ?? (instance = new MessageManager()); }
		}

		/// <summary>
		/// 読み込んだ全シートのメッセージ.
		/// </summary>
		public MessageCollection Messages { get; private set; }

		/// <summary>
		/// メッセージ属性の defaultColor が指す色のテーブル.
		/// </summary>
		public PropertySheet<string, MessageColor> ColorTable { get; private set; }

		/// <summary>
		/// メッセージを空にして色テーブルを読み込む. 以降のアセットは owner が読み込む.
		/// </summary>
		public IAction Initialize(Scene owner)
		{
			this.owner = owner;
			messages.Clear();
			return new CoroutineProcessor(InitializeProcess());
		}

		private IEnumerable<IAction> InitializeProcess()
		{
			var bundle = owner.LoadAssetBundle(ColorTableAssetBundleName);
			yield return bundle;
			if (bundle.Result != HttpResult.Success)
			{
				throw new AssetException(ColorTableAssetBundleName + " を読み込めません. (" + bundle.ErrorMessage + ")");
			}
			var load = owner.LoadAsset<TextAsset>(ColorTableAssetBundleName, ColorTableAssetName);
			yield return load;
			ColorTable = PropertySheetReader.Read<string, MessageColor>(ColorTableAssetName, load.Result.text);
		}

		/// <summary>
		/// 読み込み済みのアセットバンドルからメッセージシートを読み, メッセージを加える. ラベルの重複は例外になる.
		/// </summary>
		/// <typeparam name="TAttr">メッセージ属性の型.</typeparam>
		public IAction AddMessages<TAttr>(string assetBundleName, string assetName)
		{
			var load = owner.LoadAsset<TextAsset>(assetBundleName, assetName);
			return new ActionListener<TextAsset>(load, text => {
				foreach (var message in MessageSheetReader.Read<TAttr>(text.text).Messages.Values)
				{
					messages.Add(message.Label, message);
				}
			});
		}
	}
}
