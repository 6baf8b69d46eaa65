/*
 * Defines token kinds for line and page breaks, macro slots, colour changes and custom tag
 * openings and closings, all deriving from the empty abstract Token. MessageSheetReader creates
 * them from token codes, and TextExtension tells them apart by type tests. A new kind therefore
 * renders as nothing in both renderers unless a branch is added there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Priratix
{
    /// <summary>
    /// Created for code cc; ToRichText emits a &lt;/color&gt; for it only while a colour tag is
    /// open.
    /// </summary>
    internal class ColorChangeCloseToken : Token
    {
        public ColorChangeCloseToken()
        {
        }
    }

    /// <summary>
    /// Created for code co; ToRichText writes its colour as a &lt;color=#RRGGBBAA&gt; tag.
    /// </summary>
    internal class ColorChangeOpenToken : Token
    {
        public ColorChangeOpenToken(Color color)
        {
            this.Color = color;
        }

        public Color Color { get; set; }
    }

    /// <summary>
    /// 色を変更するトークンを表します.
    /// </summary>
    public class ColorChangeToken : Token
    {
        /// <summary>
        /// ToRichText has no branch for this type, so it renders nothing there; the colour tags in
        /// rich text come from ColorChangeOpenToken.
        /// </summary>
        private Color color;

        public ColorChangeToken(Color color)
        {
            this.color = color;
        }

        /// <summary>
        /// 色を取得または設定します.
        /// </summary>
        public Color Color
        {
            get { return this.color; }
            set { this.color = value; }
        }
    }

    public class CustomTagCloseToken : Token
    {
        private TagDefine tag;

        public CustomTagCloseToken(TagDefine tag)
        {
            this.tag = tag;
        }

        public TagDefine Tag
        {
            set { this.tag = value; }
            get { return this.tag; }
        }
    }

    /// <summary>
    /// カスタムタグを扱うトークンを表します.
    /// </summary>
    public class CustomTagToken : Token
    {
        private TagDefine tag;
        /// <summary>
        /// The arguments dictionary is kept by reference as ReadTagArguments built it, keyed by
        /// argument name.
        /// </summary>
        private Dictionary<string, object> parameters;

        public CustomTagToken(TagDefine tag, Dictionary<string, object> parameters)
        {
            this.tag = tag;
            this.parameters = parameters;
        }

        public TagDefine Tag
        {
            set { this.tag = value; }
            get { return this.tag; }
        }

        public Dictionary<string, object> Parameters
        {
            get { return this.parameters; }
        }
    }

    /// <summary>
    /// 改行するトークンを表します.
    /// </summary>
    public class LineBreakToken : Token
    {
        public LineBreakToken()
        {
        }
    }

    /// <summary>
    /// ページ切り替えを行うトークンを表します.
    /// </summary>
    public class PageBreakToken : Token
    {
        public PageBreakToken()
        {
        }
    }

    /// <summary>
    /// マクロの挿入を表すトークンを表します.
    /// </summary>
    public class TemporaryMacroToken : Token {
        /// <summary>
        /// Index into the macroParameters array passed to ToPlainText or ToRichText.
        /// </summary>
        private int index;

        public TemporaryMacroToken(int index) {
            this.index = index;
        }

        public int Index {
            get { return this.index; }
            set { this.index = value; }
        }
    }
    
    /// <summary>
    /// 表現の最小単位であるトークンを表します.
    /// </summary>
    public abstract class Token
    {
    }
}
