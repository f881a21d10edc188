// Stand-in for the SimpleJSON copy embedded in I2 Localization (not its code): a view over the SimpleJSON stand-in.
namespace I2.Loc.SimpleJSON
{
    /// <summary>I2's node type; wraps a global SimpleJSON node, which does the parsing and lookups.</summary>
    public class JSONNode
    {
        private readonly global::SimpleJSON.JSONNode mNode;

        private JSONNode(global::SimpleJSON.JSONNode aNode)
        {
            mNode = aNode;
        }

        internal static JSONNode Wrap(global::SimpleJSON.JSONNode aNode)
        {
            return aNode == null ? null : new JSONNode(aNode);
        }

        public int Count
        {
            get { return mNode.Count; }
        }

        public string Value
        {
            get { return mNode.Value; }
        }

        public JSONNode this[string aKey]
        {
            get { return new JSONNode(mNode[aKey]); }
        }

        public JSONNode this[int aIndex]
        {
            get { return new JSONNode(mNode[aIndex]); }
        }

        public static implicit operator string(JSONNode aNode)
        {
            return aNode == null ? null : aNode.Value;
        }

        public override string ToString()
        {
            return Value;
        }
    }

    public static class JSON
    {
        /// <summary>Same rules as SimpleJSON.JSON.Parse: null for empty or invalid text.</summary>
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Wrap(global::SimpleJSON.JSON.Parse(aJSON));
        }
    }
}
