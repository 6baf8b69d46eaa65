/*
 * Holds one labelled record from a message sheet: its label, an attribute object and the list of
 * texts.
 */
using System;
using System.Collections.Generic;

namespace Priratix
{
    public class Message
    {
        public Message(string label, object attr, IEnumerable<Text> texts)
        {
            this.label = label;
            this.attr = attr;
            // The texts are copied into a new list, but Texts returns that list itself, so callers
            // can modify this message's texts through it.
            this.texts = new List<Text>(texts);
        }

        private string label;
        private object attr;
        private List<Text> texts;

        [DebugEntity(Caption = "ラベル", Order=100)]
        public string Label
        {
            get { return this.label; }
        }

        [DebugEntity(Caption = "属性", Order=150)]
        public object Attribute
        {
            get { return this.attr; }
        }

        [DebugEntity(Caption = "テキスト", Order=200)]
        public List<Text> Texts
        {
            get { return this.texts; }
        }

        public override string ToString()
        {
            return this.label;
        }
    }
}
