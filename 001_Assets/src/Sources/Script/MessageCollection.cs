/*
 * Gives read-only, label-keyed access to a set of messages. The constructor keeps the given
 * dictionary itself rather than a copy, so later changes made through that dictionary show up
 * here; lookups, label checks, the key and value views and enumeration all read straight from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Forest
{
	/// <summary>
	/// ひとつのメッセージ要素の集合
	/// </summary>
	public class MessageCollection : IEnumerable<KeyValuePair<string, Priratix.Message>>
	{
		/// <summary>
		/// ひとつのメッセージ要素の集合を作成します.
		/// </summary>
		/// <param name="dict">ラベル/メッセージ の値対.</param>
		public
		MessageCollection (Dictionary<string, Priratix.Message> dict)
		{
			messages = dict;
		}

		/// <summary>
		/// 要素数
		/// </summary>
		[Priratix.DebugEntity(Caption="メッセージ件数", Order=100)]
		public int
		Count {
			get {
				return messages.Count;
			}
		}

		/// <summary>
		/// 添字でメッセージを取得します.
		/// </summary>
		/// <param name="label">ラベル.</param>
		public Priratix.Message
		this [string label] {
			get {
				return GetMessage (label);
			}
			set {
				// Writing through the indexer always throws, which keeps the collection read-only
				// from this side.
				throw new NotSupportedException ("このコレクションは読み取り専用です.");
			}
		}

		/// <summary>
		/// メッセージを取得します.
		/// </summary>
		/// <returns>The message.</returns>
		/// <param name="label">Label.</param>
		[Priratix.DebugEntity(Caption="メッセージを取得", Order=200)]
		public Priratix.Message
		GetMessage (string label)
		{
			// A missing label is not turned into null or a default; the KeyNotFoundException from
			// the dictionary is rethrown to the caller, so check ContainsLabel first when a label
			// may be absent.
			Priratix.Message result;

			try {
				result = messages [label];
			}
			catch (KeyNotFoundException e) {
				throw e;
			}

			return result;
		}

		/// <summary>
		/// 指定したラベルが存在しているかどうか.
		/// </summary>
		/// <returns>The contains.</returns>
		/// <param name="label">Label.</param>
		public bool
		ContainsLabel (string label)
		{
			return messages.ContainsKey (label);
		}

		/// <summary>
		/// このコレクションが保有しているラベルのコレクション.
		/// </summary>
		/// <value>The keys.</value>
		[Priratix.DebugEntity(Caption="ラベルの集合", Order=300)]
		public IEnumerable<string>
		Labels {
			get {
				// Returns the dictionary's live key view, not a snapshot.
				return messages.Keys;
			}
		}

		[Priratix.DebugEntity(Caption="メッセージの集合", Order=310)]
		public IEnumerable<Priratix.Message>
		Messages {
			get {
				return messages.Values;
			}
		}

		/// <summary>
		/// 列挙子を作成します.
		/// </summary>
		/// <returns>列挙子.</returns>
		public IEnumerator<KeyValuePair<string, Priratix.Message>>
		GetEnumerator ()
		{
			return messages.GetEnumerator ();
		}

		IEnumerator
		IEnumerable.GetEnumerator ()
		{
			return messages.GetEnumerator ();
		}

		Dictionary<string, Priratix.Message> messages;
	}
}
