/*
 * Indexes tag definitions by name and messages by label, so they can be looked up after reading.
 */
using System.Collections.Generic;
using System.Linq;

namespace Priratix
{
    /// <summary>
    /// リッチテキストのシートデータを表す型です.
    /// </summary>
    public class MessageSheet
    {
        /// <summary>
        /// <see cref="MessageSheet"/> オブジェクトを生成します.
        /// </summary>
        public MessageSheet(
            IEnumerable<TagDefine> tags,
            IEnumerable<Message> messages
            )
        {
            // ToDictionary enumerates each sequence here, so lazily produced tags or messages are
            // parsed at this point; a duplicate or null name or label throws.
            this.tags = tags.ToDictionary(t => t.Name);
            this.messages = messages.ToDictionary(m => m.Label);
        }

        private Dictionary<string, TagDefine> tags;
        private Dictionary<string, Message> messages;

        /// <summary>
        /// タグ定義セットを取得します.
        /// </summary>
        public Dictionary<string, TagDefine> Tags
        {
            get { return tags; }
        }

        /// <summary>
        /// メッセージセットを取得します.
        /// </summary>
        public Dictionary<string, Message> Messages
        {
            get { return this.messages; }
        }
    }
}
