/*
 * Extension methods that treat any token sequence as pages split by PageBreakToken and lines split
 * by either break token. They also render the sequence as plain text or as Unity rich text.
 * GetPage, GetLine, NumPages and NumLines count the same way, so the valid indices run from zero
 * to the count minus one. The two renderers differ only in how they handle colour tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Priratix
{
    /// <summary>
    /// <see cref="Text"/>の拡張メソッドを定義するユーティリティ型です.
    /// </summary>
    public static class TextExtension 
    {
        /// <summary>
        /// ページ番号を指定して、そのページのテキスト部分を取得します.
        /// </summary>
        public static IEnumerable<Token> GetPage(
            this IEnumerable<Token> self, int pageIndex
            )
        {
            // Pages are numbered from zero, and break tokens are not yielded. Example: A, P, B, P,
            // C with pageIndex 1 yields B, then stops at the second break because page becomes 2.
            int page = 0;
            foreach (var token in self) {
                if (token is PageBreakToken) {
                    ++ page;
                    if (page > pageIndex) {
                        break;
                    }
                }
                else if (page == pageIndex) {
                    yield return token;
                }
            }
        }

        /// <summary>
        /// 行番号を指定して、その行のテキスト部分を取得します.
        /// </summary>
        public static IEnumerable<Token> GetLine(
            this IEnumerable<Token> self, int lineIndex
            )
        {
            // Both break kinds end a line, so lines are counted across pages. Example: A, N, B, P,
            // C has lines A, B and C, and lineIndex 2 yields C.
            int line = 0;
            foreach (var token in self) {
                if (token is PageBreakToken || token is LineBreakToken) {
                    ++ line;
                    if (line > lineIndex) {
                        break;
                    }
                }
                else if (line == lineIndex) {
                    yield return token;
                }
            }
        }

        /// <summary>
        /// 文字列化します.
        /// </summary>
        /// <returns>文字列.</returns>
        public static string ToPlainText(this IEnumerable<Token> self, params string[] macroParameters)
        {
            var buf = new StringBuilder();
            foreach (var token in self) {
                if (token is PlainTextToken) {
                    var tok = (PlainTextToken) token;
                    buf.Append(tok.Text);
                }
                else if (token is LineBreakToken || token is PageBreakToken) {
                    buf.Append("\n");
                }
                else if (token is TemporaryMacroToken) {
                    var tok = (TemporaryMacroToken) token;
                    // Macro tokens take the value at their index from macroParameters, and an
                    // index outside the array prints the index in brackets. Example: index 2 with
                    // one value gives "[2]". Colour and custom tag tokens add nothing here.
                    if (tok.Index >= 0 && tok.Index < macroParameters.Length) {
                        buf.Append(macroParameters[tok.Index]);
                    }
                    else {
                        buf.Append("[");
                        buf.Append(tok.Index);
                        buf.Append("]");
                    }
                }
                else {
                    // 無視.
                }
            }
            return buf.ToString();
        }

        public static string ToRichText(this IEnumerable<Token> self, params string[] macroParameters)
        {
            var buf = new StringBuilder();
            // Counts opened colour tags so that an unmatched close emits nothing and any tags
            // still open are closed at the end. Example: open, open, close yields one </color> for
            // the close and one more after the loop.
            int colorOpenCount = 0;
            foreach (var token in self) {
                if (token is PlainTextToken) {
                    var tok = (PlainTextToken) token;
                    buf.Append(tok.Text);
                }
                else if (token is LineBreakToken || token is PageBreakToken) {
                    buf.Append("\n");
                }
                else if (token is TemporaryMacroToken) {
                    var tok = (TemporaryMacroToken) token;
                    if (tok.Index >= 0 && tok.Index < macroParameters.Length) {
                        buf.Append(macroParameters[tok.Index]);
                    }
                    else {
                        buf.Append("[");
                        buf.Append(tok.Index);
                        buf.Append("]");
                    }
                }
                else if (token is ColorChangeOpenToken) {
                    var tok = (ColorChangeOpenToken) token;
                    buf.Append("<color=");
                    buf.Append(ColorToString(tok.Color));
                    buf.Append(">");
                    ++colorOpenCount;
                }
                else if (token is ColorChangeCloseToken) {
                    if (0 < colorOpenCount) {
                        buf.Append("</color>");
                        --colorOpenCount;
                    }
                }
                else {
                    // 無視.
                }
            }
            for (; 0 < colorOpenCount; --colorOpenCount) {
                buf.Append("</color>");
            }
            return buf.ToString();
        }

        private static string ColorToString(Color color)
        {
            var buf = new StringBuilder("#");
            // Each channel is scaled to 0 to 255, truncated by the byte cast and written as two
            // lowercase hex digits in RRGGBBAA order. Example: (1, 0.5, 0, 1) gives 255, 127, 0,
            // 255, which is "#ff7f00ff".
            buf.Append(((byte)(color.r * 255.0f)).ToString("x2"));
            buf.Append(((byte)(color.g * 255.0f)).ToString("x2"));
            buf.Append(((byte)(color.b * 255.0f)).ToString("x2"));
            buf.Append(((byte)(color.a * 255.0f)).ToString("x2"));
            return buf.ToString();
        }

        /// <summary>
        /// ページ数を取得します.
        /// </summary>
        public static int NumPages(this IEnumerable<Token> self)
        {
            // One more than the number of page breaks, so an empty sequence counts as one page.
            return self.Count(token => token is PageBreakToken) + 1;
        }

        /// <summary>
        /// 行数を取得します.
        /// </summary>
        public static int NumLines(this IEnumerable<Token> self)
        {
            // Counts both break kinds, so an empty sequence counts as one line.
            return self.Count(token => token is PageBreakToken || token is LineBreakToken) + 1;
        }
    }
}
