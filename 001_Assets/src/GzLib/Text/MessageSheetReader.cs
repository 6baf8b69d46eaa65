/*
 * Parses a LitJson document into a MessageSheet. Read checks the type and version fields, then
 * reads the tags array into TagDefine objects. It then reads the records array, where each record
 * has a label, an attrs node turned into an object of the requested type, and texts made of token
 * arrays. Custom tag tokens look up their TagDefine by name in a dictionary built from the tags
 * just read, so every tag a record uses must be declared in the tags array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using UnityEngine;
using LitJson;


namespace Priratix
{
    public static class MessageSheetReader
    {
        /// <summary>
        /// メッセージファイルの形式名を定義します.
        /// </summary>
        private const string FileType = "gzmsgj";

        /// <summary>
        /// 対応するメッセージファイルの形式バージョン番号を定義します.
        /// </summary>
        private const int CurrentVersion = 1;

        public static MessageSheet Read<T>(string data)
        {
            // The generic form only supplies typeof(T) as the attribute type.
            return Read(data, typeof(T));
        }

        public static MessageSheet Read(string data, Type attributeType = null)
        {
            JsonData rootData = JsonMapper.ToObject(data);
            Verify(rootData);

            // ReadTagDefines and ReadMessages are iterator methods, so their parsing runs when the
            // sequences are enumerated. The tags are enumerated by the ToDictionary call below and
            // again in MessageSheet's constructor, and the messages only in MessageSheet's
            // constructor.
            var tags = ReadTagDefines(rootData);
            var messages = ReadMessages(
                tags.ToDictionary(t => t.Name), rootData, attributeType
                );

            return new MessageSheet(tags, messages);
        }

        private static void Verify(JsonData json)
        {
            // Both fields must match exactly: type must equal FileType and version must equal
            // CurrentVersion, so any other version throws, newer ones included.
            if ((string) json["type"] != FileType) {
                throw new InvalidOperationException(
                    "Gzライブラリが扱えるメッセージデータではありません."
                );
            }
            if ((int) json["version"] != CurrentVersion) {
                throw new InvalidOperationException(
                    "メッセージシートのバージョン番号が想定と異なります."
                );
            }
        }

        private static IEnumerable<TagDefine> ReadTagDefines(JsonData json)
        {
            foreach (JsonData tag in (IEnumerable) json["tags"]) {
                string name = (string) tag["name"];
                bool hasRange = (bool) tag["hasRange"];
                var parameters = ReadTagParameters(tag["parameters"]);

                yield return new TagDefine(name, hasRange, parameters);
            }
        }

        private static IEnumerable<TagParameter> ReadTagParameters(JsonData parameters)
        {
            foreach (JsonData param in (IEnumerable) parameters) {
                string name = (string) param["name"];
                string type = (string) param["type"];
                JsonData defaultValueNode = param["defaultValue"];
                object defaultValue;

                // The default value keeps the JSON kind: null stays null, booleans become bool,
                // and integers become int or long as LitJson holds them. Doubles are narrowed to
                // float, and anything else is cast to string. Example: 0.5 becomes 0.5f and 3
                // becomes int 3.
                if (defaultValueNode == null) {
                    defaultValue = null;
                }
                else if (defaultValueNode.IsBoolean) {
                    defaultValue = (bool) defaultValueNode;
                }
                else if (defaultValueNode.IsInt || defaultValueNode.IsLong) {
                    defaultValue = defaultValueNode.IsInt ? (object) (int) defaultValueNode : (long) defaultValueNode;
                }
                else if (defaultValueNode.IsDouble) {
                    defaultValue = (float) defaultValueNode;
                }
                else {
                    defaultValue = (string) defaultValueNode;
                }

                yield return new TagParameter(name, type, defaultValue);
            }
        }
        
        private static IEnumerable<Message> ReadMessages(Dictionary<string, TagDefine> tags, JsonData parameters, Type attributeType)
        {
            foreach (JsonData message in (IEnumerable) parameters["records"]) {
                string label = (string) message["label"];
                object attrs = ReadAttributes(message["attrs"], attributeType);
                var texts = ReadTexts(tags, message["texts"]);

                yield return new Message(label, attrs, texts);
            }
        }

        private static object ReadAttributes(JsonData attributes, Type attributeType)
        {
            // Without an attribute type the attrs node is not deserialized, and the message's
            // Attribute is null.
            if (attributeType == null) {
                return null;
            }

            return JsonDataDeserializer.Deserialize(attributes, attributeType);
        }

        private static List<Text> ReadTexts(Dictionary<string, TagDefine> tags, JsonData texts)
        {
            // Each element of texts becomes one Text, and each Text is an array of token objects
            // read in order.
            var result = new List<Text>(texts.Count);

            foreach (JsonData textData in (IEnumerable) texts) {
                var tokens = new LinkedList<Token>();

                foreach (JsonData tokenData in (IEnumerable) textData) {
                    tokens.AddLast(ReadToken(tags, tokenData));
                }

                result.Add(new Text(tokens));
            }

            return result;
        }

        private static Token ReadToken(Dictionary<string, TagDefine> tags, JsonData token)
        {
            // Token kind codes are: t for plain text in v; co for a colour opening with a hex code
            // in v; cc for a colour closing; n for a line break; p for a page break; x for a macro
            // slot with index i; u for a custom tag opening named by k with arguments in p; and q
            // for a custom tag closing named by k. Any other code throws.
            string type = (string) token["t"];
            switch (type) {
            case "t":
                return new PlainTextToken((string) token["v"]);
            case "co":
                var color = ReadColor((string) token["v"]);
                return new ColorChangeOpenToken(color);
            case "cc":
                return new ColorChangeCloseToken();
            case "n":
                return new LineBreakToken();
            case "p":
                return new PageBreakToken();
            case "x":
                return new TemporaryMacroToken((int) token["i"]);
            case "u":
                // A tag name missing from tags makes the dictionary indexer throw
                // KeyNotFoundException.
                TagDefine usingTag = tags[ (string) token["k"] ];
                var psUsing = ReadTagArguments(token["p"]);
                return new CustomTagToken(usingTag, psUsing);
            case "q":
                TagDefine closingTag = tags[ (string) token["k"] ];
                return new CustomTagCloseToken(closingTag);
            default:
                throw new InvalidOperationException(
                    "未知のタグ種別です. (" + type + ")"
                    );
            }
        }

        private static Color ReadColor(string str)
        {
            // Six hex digits are read as RRGGBB with full alpha, and eight as RRGGBBAA. Example:
            // "ff8000" gives bytes 255, 128 and 0, which is the colour (1, about 0.502, 0, 1);
            // "ff800080" gives the same colour with alpha about 0.502. Non-hex characters make
            // UInt32.Parse throw.
            if (str.Length == 6) {
                uint xrgb = UInt32.Parse(str, NumberStyles.HexNumber);
                byte r = (byte)((xrgb >> 16) & 0xff);
                byte g = (byte)((xrgb >>  8) & 0xff);
                byte b = (byte)((xrgb >>  0) & 0xff);
                return new Color(r / 255f, g / 255f, b / 255f);
            }
            else if (str.Length == 8) {
                uint xrgba = UInt32.Parse(str, NumberStyles.HexNumber);
                byte r = (byte)((xrgba >> 24) & 0xff);
                byte g = (byte)((xrgba >> 16) & 0xff);
                byte b = (byte)((xrgba >>  8) & 0xff);
                byte a = (byte)((xrgba >>  0) & 0xff);
                return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
            }
            else {
                throw new InvalidOperationException(str + " は色コードとして不正です.");
            }
        }

        private static Dictionary<string, object> ReadTagArguments(JsonData args)
        {
            var result = new Dictionary<string, object>();

            // Arguments are read from the object node through its IOrderedDictionary view, one
            // entry per key.
            foreach (DictionaryEntry kvp in (IOrderedDictionary) args) {
                string key = (string) kvp.Key;
                JsonData valueNode = (JsonData) kvp.Value;

                // Accepted kinds are null, bool, int, double narrowed to float, and string. Any
                // other node, such as a long or a nested array or object, throws with the key and
                // value in the message.
                if (valueNode == null) {
                    result.Add(key, null);
                }
                else if (valueNode.IsBoolean) {
                    result.Add(key, (bool) valueNode);
                }
                else if (valueNode.IsInt) {
                    result.Add(key, (int) valueNode);
                }
                else if (valueNode.IsDouble) {
                    result.Add(key, (float) valueNode);
                }
                else if (valueNode.IsString) {
                    result.Add(key, (string) valueNode);
                }
                else {
                    throw new InvalidOperationException(
                        "key=" + key + ", value=" + valueNode.ToString()
                        + " をタグパラメータとして読み取れません.");
                }
            }

            return result;
        }
    }
}
