// Stand-in for the SimpleJSON library (not its code): a small JSON reader with its node API.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    /// <summary>The kinds of node a parse can give; Missing stands for an absent key or index.</summary>
    internal enum JSONNodeType
    {
        Missing,
        Null,
        Bool,
        Number,
        String,
        Array,
        Object
    }

    /// <summary>
    /// One parsed value. Reading a key or index that is not there gives a (non-null) Missing node
    /// whose Value is "" and Count is 0, so chains like node["a"][0]["b"].Value never throw.
    /// </summary>
    public class JSONNode
    {
        /// <summary>
        /// Every absent key or index returns this one shared, read-only node. SimpleJSON instead
        /// hands back a new JSONLazyCreator each time, which compares equal to null and creates the
        /// missing path when a value is assigned to it.
        /// </summary>
        private static readonly JSONNode sMissing = new JSONNode(JSONNodeType.Missing, "");

        private readonly List<JSONNode> mChildren;
        private readonly Dictionary<string, int> mIndexByKey;

        internal JSONNodeType Tag { get; }

        /// <summary>Text of a string, number or bool ("true"/"false"); "" for null, arrays, objects and missing nodes.</summary>
        public string Value { get; }

        internal JSONNode(JSONNodeType aType, string aValue)
        {
            Tag = aType;
            Value = aValue ?? "";
            if (aType == JSONNodeType.Array || aType == JSONNodeType.Object)
            {
                mChildren = new List<JSONNode>();
            }
            if (aType == JSONNodeType.Object)
            {
                mIndexByKey = new Dictionary<string, int>(StringComparer.Ordinal);
            }
        }

        /// <summary>Number of array items or object members; 0 for anything else.</summary>
        public int Count
        {
            get { return mChildren == null ? 0 : mChildren.Count; }
        }

        /// <summary>Object member by key; a missing node when absent or when this is not an object.</summary>
        public JSONNode this[string aKey]
        {
            // Both indexers here only get values, so a parsed tree cannot be edited. SimpleJSON's
            // indexers also set members and items.
            get
            {
                int tIndex;
                if (mIndexByKey != null && aKey != null && mIndexByKey.TryGetValue(aKey, out tIndex))
                {
                    return mChildren[tIndex];
                }
                return sMissing;
            }
        }

        /// <summary>Array item (or object member in document order) by index; a missing node when out of range.</summary>
        public JSONNode this[int aIndex]
        {
            get
            {
                if (mChildren == null || aIndex < 0 || aIndex >= mChildren.Count)
                {
                    return sMissing;
                }
                return mChildren[aIndex];
            }
        }

        internal void Add(string aKey, JSONNode aNode)
        {
            int tIndex;
            if (mIndexByKey != null && mIndexByKey.TryGetValue(aKey, out tIndex))
            {
                // A repeated key keeps its first position and takes the last value.
                mChildren[tIndex] = aNode;
                return;
            }
            if (mIndexByKey != null)
            {
                mIndexByKey[aKey] = mChildren.Count;
            }
            mChildren.Add(aNode);
        }

        public static implicit operator string(JSONNode aNode)
        {
            // The null test here is plain reference equality, so a missing member converts to ""
            // rather than null. In SimpleJSON the missing (lazy) node compares equal to null, and
            // the same conversion gives null.
            return aNode == null ? null : aNode.Value;
        }

        public override string ToString()
        {
            return Value;
        }
    }

    public static class JSON
    {
        /// <summary>
        /// Parses one JSON document. Returns null when the text is empty or not valid JSON
        /// (callers test the result against null before reading it).
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
            {
                return null;
            }
            // Malformed text is caught below and turned into a null result. SimpleJSON's own
            // parser accepts much malformed text, and on the errors it does detect, such as
            // unbalanced quotes, it throws instead of returning null.
            try
            {
                return new JsonReader(aJSON).ReadDocument();
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }

    /// <summary>Recursive-descent reader over RFC 8259 JSON; shared by SimpleJSON and I2.Loc.SimpleJSON.</summary>
    internal sealed class JsonReader
    {
        private const int MAX_DEPTH = 512;

        private readonly string mText;
        private int mPos;

        public JsonReader(string aText)
        {
            mText = aText;
        }

        public JSONNode ReadDocument()
        {
            if (mText.Length > 0 && mText[0] == '\uFEFF')
            {
                mPos = 1; // byte-order mark left by a file read
            }
            JSONNode tRoot = ReadValue(0);
            SkipWhitespace();
            if (mPos != mText.Length)
            {
                throw Error("unexpected text after the value");
            }
            return tRoot;
        }

        private JSONNode ReadValue(int aDepth)
        {
            if (aDepth > MAX_DEPTH)
            {
                throw Error("nesting too deep");
            }
            SkipWhitespace();
            if (mPos >= mText.Length)
            {
                throw Error("unexpected end");
            }
            char c = mText[mPos];
            switch (c)
            {
                case '{':
                    return ReadObject(aDepth);
                case '[':
                    return ReadArray(aDepth);
                case '"':
                    return new JSONNode(JSONNodeType.String, ReadString());
                case 't':
                    ExpectWord("true");
                    return new JSONNode(JSONNodeType.Bool, "true");
                case 'f':
                    ExpectWord("false");
                    return new JSONNode(JSONNodeType.Bool, "false");
                case 'n':
                    ExpectWord("null");
                    // A JSON null carries the Value "" here, whereas SimpleJSON's null node
                    // reports the text "null".
                    return new JSONNode(JSONNodeType.Null, "");
                default:
                    if (c == '-' || (c >= '0' && c <= '9'))
                    {
                        return new JSONNode(JSONNodeType.Number, ReadNumber());
                    }
                    throw Error("unexpected character '" + c + "'");
            }
        }

        private JSONNode ReadObject(int aDepth)
        {
            JSONNode tNode = new JSONNode(JSONNodeType.Object, "");
            mPos++;
            SkipWhitespace();
            if (TryConsume('}'))
            {
                return tNode;
            }
            while (true)
            {
                SkipWhitespace();
                if (mPos >= mText.Length || mText[mPos] != '"')
                {
                    throw Error("expected a key");
                }
                string tKey = ReadString();
                SkipWhitespace();
                if (!TryConsume(':'))
                {
                    throw Error("expected ':'");
                }
                tNode.Add(tKey, ReadValue(aDepth + 1));
                SkipWhitespace();
                if (TryConsume(','))
                {
                    continue;
                }
                if (TryConsume('}'))
                {
                    return tNode;
                }
                throw Error("expected ',' or '}'");
            }
        }

        private JSONNode ReadArray(int aDepth)
        {
            JSONNode tNode = new JSONNode(JSONNodeType.Array, "");
            mPos++;
            SkipWhitespace();
            if (TryConsume(']'))
            {
                return tNode;
            }
            while (true)
            {
                tNode.Add(null, ReadValue(aDepth + 1));
                SkipWhitespace();
                if (TryConsume(','))
                {
                    continue;
                }
                if (TryConsume(']'))
                {
                    return tNode;
                }
                throw Error("expected ',' or ']'");
            }
        }

        private string ReadString()
        {
            mPos++; // opening quote
            StringBuilder tBuilder = new StringBuilder();
            while (true)
            {
                if (mPos >= mText.Length)
                {
                    throw Error("unterminated string");
                }
                char c = mText[mPos++];
                if (c == '"')
                {
                    return tBuilder.ToString();
                }
                if (c < ' ')
                {
                    throw Error("control character in string");
                }
                if (c != '\\')
                {
                    tBuilder.Append(c);
                    continue;
                }
                if (mPos >= mText.Length)
                {
                    throw Error("unterminated escape");
                }
                char e = mText[mPos++];
                switch (e)
                {
                    case '"': tBuilder.Append('"'); break;
                    case '\\': tBuilder.Append('\\'); break;
                    case '/': tBuilder.Append('/'); break;
                    case 'b': tBuilder.Append('\b'); break;
                    case 'f': tBuilder.Append('\f'); break;
                    case 'n': tBuilder.Append('\n'); break;
                    case 'r': tBuilder.Append('\r'); break;
                    case 't': tBuilder.Append('\t'); break;
                    case 'u':
                        int tCode;
                        if (mPos + 4 > mText.Length
                            || !int.TryParse(mText.AsSpan(mPos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out tCode))
                        {
                            throw Error("bad \\u escape");
                        }
                        tBuilder.Append((char)tCode);
                        mPos += 4;
                        break;
                    default:
                        throw Error("bad escape '\\" + e + "'");
                }
            }
        }

        private string ReadNumber()
        {
            int tStart = mPos;
            TryConsume('-');
            if (TryConsume('0'))
            {
                // no further integer digits after a leading zero
            }
            else if (!ReadDigits())
            {
                throw Error("expected a digit");
            }
            if (TryConsume('.') && !ReadDigits())
            {
                throw Error("expected a digit after '.'");
            }
            if (TryConsume('e') || TryConsume('E'))
            {
                if (!TryConsume('+'))
                {
                    TryConsume('-');
                }
                if (!ReadDigits())
                {
                    throw Error("expected an exponent");
                }
            }
            return mText.Substring(tStart, mPos - tStart);
        }

        private bool ReadDigits()
        {
            int tStart = mPos;
            while (mPos < mText.Length && mText[mPos] >= '0' && mText[mPos] <= '9')
            {
                mPos++;
            }
            return mPos > tStart;
        }

        private void ExpectWord(string aWord)
        {
            if (string.CompareOrdinal(mText, mPos, aWord, 0, aWord.Length) != 0)
            {
                throw Error("expected '" + aWord + "'");
            }
            mPos += aWord.Length;
        }

        private bool TryConsume(char aChar)
        {
            if (mPos < mText.Length && mText[mPos] == aChar)
            {
                mPos++;
                return true;
            }
            return false;
        }

        private void SkipWhitespace()
        {
            while (mPos < mText.Length && (mText[mPos] == ' ' || mText[mPos] == '\t' || mText[mPos] == '\n' || mText[mPos] == '\r'))
            {
                mPos++;
            }
        }

        private FormatException Error(string aWhat)
        {
            return new FormatException("JSON: " + aWhat + " at position " + mPos);
        }
    }
}
