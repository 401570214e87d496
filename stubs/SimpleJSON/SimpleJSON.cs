// Stand-in for the SimpleJSON library (JSON.Parse and its node classes), written from its callers; parsing is done by System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string pJSON)
        {
            var lOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using (JsonDocument lDoc = JsonDocument.Parse(pJSON, lOptions))
            {
                return JSONNode.FromElement(lDoc.RootElement, null);
            }
        }
    }

    // A plain JSONNode is a leaf (string, number, bool); with no value it is a missing key or a JSON null, and equals null.
    public class JSONNode
    {
        string mValue;

        public string Key { get; private set; }

        /// <summary>
        /// On a leaf node either indexer gives a new empty node that equals null and reads as "",
        /// where SimpleJSON's own JSONNode gives null itself.
        /// </summary>
        public virtual JSONNode this[string pKey] => new JSONNode();

        public virtual JSONNode this[int pIndex] => new JSONNode();

        public virtual int Count => 0;

        public virtual IEnumerable<string> Keys => new string[0];

        public virtual string Value => mValue ?? "";

        public float AsFloat => float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float lV) ? lV : 0f;

        public int AsInt => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double lV) ? (int)lV : 0;

        /// <summary>
        /// Any text other than true or false gives false here, while SimpleJSON's AsBool gives true
        /// for any other non-empty value.
        /// </summary>
        public bool AsBool => bool.TryParse(Value, out bool lV) && lV;

        public JSONArray AsArray => this as JSONArray;

        public JSONObject AsObject => this as JSONObject;

        bool IsMissing => mValue == null && !(this is JSONArray) && !(this is JSONObject);

        internal static JSONNode FromElement(JsonElement pElement, string pKey)
        {
            JSONNode lNode;
            switch (pElement.ValueKind)
            {
                case JsonValueKind.Object:
                    var lObject = new JSONObject();
                    foreach (JsonProperty lProp in pElement.EnumerateObject())
                    {
                        lObject.Set(FromElement(lProp.Value, lProp.Name));
                    }
                    lNode = lObject;
                    break;
                case JsonValueKind.Array:
                    var lArray = new JSONArray();
                    foreach (JsonElement lItem in pElement.EnumerateArray())
                    {
                        lArray.Items.Add(FromElement(lItem, null));
                    }
                    lNode = lArray;
                    break;
                case JsonValueKind.String:
                    lNode = new JSONNode { mValue = pElement.GetString() };
                    break;
                case JsonValueKind.Null:
                    // A JSON null becomes a plain node whose Value is "", where SimpleJSON builds
                    // a JSONNull whose Value is "null".
                    lNode = new JSONNode();
                    break;
                default:
                    lNode = new JSONNode { mValue = pElement.GetRawText() };
                    break;
            }
            lNode.Key = pKey;
            return lNode;
        }

        public static implicit operator string(JSONNode pNode)
        {
            return pNode == null ? null : pNode.Value;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            bool lANull = a is null || a.IsMissing;
            bool lBNull = b is null || (b is JSONNode lB && lB.IsMissing);
            return lANull && lBNull;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }
    }

    public class JSONArray : JSONNode
    {
        internal readonly List<JSONNode> Items = new List<JSONNode>();

        public override JSONNode this[int pIndex] => pIndex >= 0 && pIndex < Items.Count ? Items[pIndex] : new JSONNode();

        public override int Count => Items.Count;
    }

    public class JSONObject : JSONNode
    {
        readonly Dictionary<string, JSONNode> mByKey = new Dictionary<string, JSONNode>();
        readonly List<JSONNode> mItems = new List<JSONNode>();

        internal void Set(JSONNode pNode)
        {
            if (mByKey.TryGetValue(pNode.Key, out JSONNode lOld))
            {
                mItems[mItems.IndexOf(lOld)] = pNode;
            }
            else
            {
                mItems.Add(pNode);
            }
            mByKey[pNode.Key] = pNode;
        }

        public override JSONNode this[string pKey] => mByKey.TryGetValue(pKey, out JSONNode lNode) ? lNode : new JSONNode();

        public override JSONNode this[int pIndex] => pIndex >= 0 && pIndex < mItems.Count ? mItems[pIndex] : new JSONNode();

        public override int Count => mItems.Count;

        public override IEnumerable<string> Keys
        {
            get
            {
                foreach (JSONNode lNode in mItems)
                {
                    yield return lNode.Key;
                }
            }
        }
    }
}
