/*
 * Holds one declared tag parameter: a name, a type name kept as the string given, and a default
 * value. When MessageSheetReader creates it, the default is null, bool, int, long, float or
 * string.
 */
using System;

namespace Priratix
{
    /// <summary>
    /// タグパラメータを表す型です.
    /// </summary>
    public class TagParameter
    {
        /// <summary>
        /// <see cref="TagParameter"/> オブジェクトを生成します.
        /// </summary>
        public TagParameter(string name, string type, object defaultValue)
        {
            this.name = name;
            // Type and DefaultValue are set through their properties, while name has only a getter
            // and is fixed here.
            this.Type = type;
            this.DefaultValue = defaultValue;
        }

        private string name;
        private string type;
        private object defaultValue;

        /// <summary>
        /// パラメータ名を取得します.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// パラメータの型名を取得または設定します.
        /// </summary>
        public string Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        /// <summary>
        /// 型に対応したデフォルト値を取得または設定します.
        /// </summary>
        public object DefaultValue
        {
            get { return this.defaultValue; }
            set { this.defaultValue = value; }
        }

        /// <summary>
        /// ToString を行います.
        /// </summary>
        public override string ToString()
        {
            // Produces for example "int: size" for type int and name size.
            return this.type + ": " + this.name;
        }
    }
}
