// Stand-in for the SimpleJSON library (JSON.Parse and its node classes), written from its callers; parsing is done by System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            var lOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using (JsonDocument lDoc = JsonDocument.Parse(aJSON, lOptions))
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

        public virtual JSONNode this[string aKey] => new JSONNode();

        public virtual JSONNode this[int aIndex] => new JSONNode();

        public virtual int Count => 0;

        public virtual IEnumerable<string> Keys => new string[0];

        public virtual string Value => mValue ?? "";

        public float AsFloat => float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float lV) ? lV : 0f;

        public int AsInt => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double lV) ? (int)lV : 0;

        public bool AsBool => bool.TryParse(Value, out bool lV) && lV;

        public JSONArray AsArray => this as JSONArray;

        public JSONObject AsObject => this as JSONObject;

        bool IsMissing => mValue == null && !(this is JSONArray) && !(this is JSONObject);

        internal static JSONNode FromElement(JsonElement aElement, string aKey)
        {
            JSONNode lNode;
            switch (aElement.ValueKind)
            {
                case JsonValueKind.Object:
                    var lObject = new JSONObject();
                    foreach (JsonProperty lProp in aElement.EnumerateObject())
                    {
                        lObject.Set(FromElement(lProp.Value, lProp.Name));
                    }
                    lNode = lObject;
                    break;
                case JsonValueKind.Array:
                    var lArray = new JSONArray();
                    foreach (JsonElement lItem in aElement.EnumerateArray())
                    {
                        lArray.Items.Add(FromElement(lItem, null));
                    }
                    lNode = lArray;
                    break;
                case JsonValueKind.String:
                    lNode = new JSONNode { mValue = aElement.GetString() };
                    break;
                case JsonValueKind.Null:
                    lNode = new JSONNode();
                    break;
                default:
                    lNode = new JSONNode { mValue = aElement.GetRawText() };
                    break;
            }
            lNode.Key = aKey;
            return lNode;
        }

        public static implicit operator string(JSONNode aNode)
        {
            return aNode == null ? null : aNode.Value;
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

        public override JSONNode this[int aIndex] => aIndex >= 0 && aIndex < Items.Count ? Items[aIndex] : new JSONNode();

        public override int Count => Items.Count;
    }

    public class JSONObject : JSONNode
    {
        readonly Dictionary<string, JSONNode> mByKey = new Dictionary<string, JSONNode>();
        readonly List<JSONNode> mItems = new List<JSONNode>();

        internal void Set(JSONNode aNode)
        {
            if (mByKey.TryGetValue(aNode.Key, out JSONNode lOld))
            {
                mItems[mItems.IndexOf(lOld)] = aNode;
            }
            else
            {
                mItems.Add(aNode);
            }
            mByKey[aNode.Key] = aNode;
        }

        public override JSONNode this[string aKey] => mByKey.TryGetValue(aKey, out JSONNode lNode) ? lNode : new JSONNode();

        public override JSONNode this[int aIndex] => aIndex >= 0 && aIndex < mItems.Count ? mItems[aIndex] : new JSONNode();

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
