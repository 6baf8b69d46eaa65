/*
 * Describes a custom tag declared in a message sheet: its name, whether it is used as an opening
 * and closing pair, and its parameters keyed by parameter name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Priratix
{
    /// <summary>
    /// タグを表す型です.
    /// </summary>
    public class TagDefine
    {
        /// <summary>
        /// <see cref="TagDefine"/> オブジェクトを生成します.
        /// </summary>
        public TagDefine(
            string name,
            bool hasRange,
            IEnumerable<TagParameter> parameters
            )
        {
            this.name = name;
            this.hasRange = hasRange;
            // Parameters are indexed once here, and two parameters with the same name make
            // ToDictionary throw; HasRange stays writable after construction, while Name does not.
            this.parameters = parameters.ToDictionary(p => p.Name);
        }

        private string name;
        private bool hasRange;
        private Dictionary<string, TagParameter> parameters;

        /// <summary>
        /// タグ名を取得します.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// 開始タグと終了タグが対になるかどうかを
        /// 取得または設定します.
        /// </summary>
        public bool HasRange
        {
            get { return this.hasRange; }
            set { this.hasRange = value; }
        }

        /// <summary>
        /// パラメータセットを取得します.
        /// パラメータ名をキーとする辞書の形で保持されています.
        /// </summary>
        public Dictionary<string, TagParameter> Parameters
        {
            get { return this.parameters; }
        }

        /// <summary>
        /// ToString を行います.
        /// </summary>
        public override string ToString()
        {
            return "Tag: " + this.name;
        }
    }
}
