// Replacement for the SimpleJSON library (not the original): nodes, objects, arrays and values. A
// missing key gives a node that == null and reads "" and 0; JSON null reads as the text "null".
// Parsing hands on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    /// <summary>
    /// Parse turns a System.Text.Json tree into JSONClass, JSONArray and JSONData nodes, and
    /// ToString writes them back out. JSONClass keeps its keys in insertion order, and a repeated
    /// key replaces the value in its first slot. JSONData holds text plus a flag: string values are
    /// quoted on output, while numbers, booleans and null stay raw. Setting a value through the
    /// placeholder that a missing key returns writes it into the parent. Along a chain of missing
    /// keys, each level is built as a new JSONClass.
    /// </summary>
    public class JSONNode : IEnumerable
    {
        public virtual JSONNode this[string key] { get { return new JSONLazyCreator(this, key); } set { } }
        public virtual JSONNode this[int index] { get { return new JSONLazyCreator(this, null); } set { } }
        public virtual string Value { get { return ""; } set { } }
        public virtual int Count { get { return 0; } }
        public virtual IEnumerable<JSONNode> Children { get { yield break; } }
        public IEnumerator GetEnumerator() { return Children.GetEnumerator(); }

        public virtual int AsInt
        {
            get
            {
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int)d : 0;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual float AsFloat
        {
            get { return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0; }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual bool AsBool
        {
            get { return bool.TryParse(Value, out bool b) ? b : AsInt != 0; }
            set { Value = value ? "true" : "false"; }
        }

        public JSONClass AsObject { get { return this as JSONClass; } }
        public JSONArray AsArray { get { return this as JSONArray; } }

        public static implicit operator string(JSONNode node) { return node == null ? null : node.Value; }
        public static implicit operator JSONNode(string s) { return new JSONData(s, true); }

        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null && a is JSONLazyCreator) return true;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static JSONNode Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            using (JsonDocument document = JsonDocument.Parse(json)) return From(document.RootElement);
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JSONClass();
                    foreach (JsonProperty p in e.EnumerateObject()) obj.Add(p.Name, From(p.Value));
                    return obj;
                case JsonValueKind.Array:
                    var array = new JSONArray();
                    foreach (JsonElement item in e.EnumerateArray()) array.Add(From(item));
                    return array;
                case JsonValueKind.String:
                    return new JSONData(e.GetString(), true);
                default:
                    return new JSONData(e.GetRawText(), false);
            }
        }

        internal static string Quote(string s) { return JsonSerializer.Serialize(s); }
    }

    public class JSONData : JSONNode
    {
        string data;
        bool isString;

        public JSONData(string value) : this(value, true) { }
        public JSONData(int value) : this(value.ToString(CultureInfo.InvariantCulture), false) { }
        internal JSONData(string value, bool isString) { data = value; this.isString = isString; }

        public override string Value { get { return data; } set { data = value; isString = true; } }
        public override int AsInt { set { data = value.ToString(CultureInfo.InvariantCulture); isString = false; } }
        public override string ToString() { return isString ? Quote(data) : data; }
    }

    public class JSONClass : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

        public override JSONNode this[string key]
        {
            get
            {
                int i = items.FindIndex(p => p.Key == key);
                return i < 0 ? new JSONLazyCreator(this, key) : items[i].Value;
            }
            set { Add(key, value); }
        }

        public void Add(string key, JSONNode node)
        {
            int i = items.FindIndex(p => p.Key == key);
            var pair = new KeyValuePair<string, JSONNode>(key, node);
            if (i < 0) items.Add(pair); else items[i] = pair;
        }

        public IEnumerable<string> keys { get { return items.Select(p => p.Key).ToList(); } }
        public override int Count { get { return items.Count; } }
        public override IEnumerable<JSONNode> Children { get { return items.Select(p => p.Value).ToList(); } }

        public override string ToString()
        {
            return "{" + string.Join(",", items.Select(p => Quote(p.Key) + ":" + p.Value.ToString())) + "}";
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> list = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < list.Count ? list[index] : new JSONLazyCreator(this, null); }
            set { if (index >= 0 && index < list.Count) list[index] = value; else list.Add(value); }
        }

        public void Add(JSONNode node) { list.Add(node); }
        public override int Count { get { return list.Count; } }
        public override IEnumerable<JSONNode> Children { get { return list.ToList(); } }
        public override string ToString() { return "[" + string.Join(",", list.Select(n => n.ToString())) + "]"; }
    }

    /// <summary>What a missing key gives: it equals null and reads empty, and setting a value creates the key.</summary>
    internal class JSONLazyCreator : JSONNode
    {
        readonly JSONNode parent;
        readonly string key;

        public JSONLazyCreator(JSONNode parent, string key) { this.parent = parent; this.key = key; }

        void Set(JSONNode value)
        {
            if (key == null) parent[-1] = value; else parent[key] = value;
        }

        public override JSONNode this[string childKey]
        {
            get { return new JSONLazyCreator(this, childKey); }
            set { var obj = new JSONClass(); obj.Add(childKey, value); Set(obj); }
        }

        public override string Value { get { return ""; } set { Set(new JSONData(value, true)); } }
        public override int AsInt { get { return 0; } set { Set(new JSONData(value)); } }
        public override string ToString() { return ""; }
    }
}
