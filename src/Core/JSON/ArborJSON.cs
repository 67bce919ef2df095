/*
 * Parses JSON text with Newtonsoft into a small mutable tree of JSONObject, JSONArray and
 * JSONValue nodes, and writes it back as compact JSON through ToString. JSON.Parse walks the token
 * tree recursively and keeps every scalar as its text plus a kind, so numbers are converted only
 * when AsInt, AsFloat, AsDouble or AsBool are read. Reading a key that is not there yields a
 * JSONLazy placeholder that compares equal to null and writes as null. Assigning or adding through
 * that placeholder creates the object or array and stores it in the parent under that key. Objects
 * keep their keys in insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ArborJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			// Date-like strings stay strings, and non-integer numbers are read as decimal rather
			// than double before FromToken turns them back into invariant-culture text.
			using (var reader = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
				return FromToken(JToken.ReadFrom(reader));
		}

		static JSONNode FromToken(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var obj = new JSONObject();
					foreach (var p in (JObject)token) obj[p.Key] = FromToken(p.Value);
					return obj;
				case JTokenType.Array:
					var arr = new JSONArray();
					foreach (var t in (JArray)token) arr.Add(FromToken(t));
					return arr;
				case JTokenType.Integer:
				case JTokenType.Float: return new JSONValue(Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture), JSONValue.Kind.Number);
				case JTokenType.Boolean: return new JSONValue((bool)token ? "true" : "false", JSONValue.Kind.Boolean);
				// A JSON null becomes a Null-kind value with empty text, so it reads as 0, false
				// or "" and compares equal to null.
				case JTokenType.Null: return new JSONValue("", JSONValue.Kind.Null);
				// Strings, and any other token type, are stored through the JToken string cast as
				// String-kind values.
				default: return new JSONValue((string)token, JSONValue.Kind.String);
			}
		}
	}

	public abstract class JSONNode : IEnumerable<KeyValuePair<string, JSONNode>>
	{
		/// <summary>
		/// A missing key on any node returns a fresh placeholder tied to that node, never null, so
		/// chained lookups such as n["a"]["b"] do not throw.
		/// </summary>
		public virtual JSONNode this[string key] { get { return new JSONLazy(this, key); } set { } }
		public virtual JSONNode this[int index] { get { return null; } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }
		public virtual IEnumerable<string> Keys { get { return Enumerable.Empty<string>(); } }
		public virtual bool HasKey(string key) { return false; }
		public virtual void Add(string key, JSONNode item) { }
		public virtual void Add(JSONNode item) { Add(null, item); }
		public virtual IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { yield break; }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		internal abstract void Write(System.Text.StringBuilder sb);
		public override string ToString() { var sb = new System.Text.StringBuilder(); Write(sb); return sb.ToString(); }

		public virtual JSONArray AsArray { get { return this as JSONArray; } }
		public virtual JSONObject AsObject { get { return this as JSONObject; } }
		/// <summary>
		/// The parsed double is truncated toward zero: "3.7" gives 3, and text that does not parse,
		/// such as "abc", gives 0.
		/// </summary>
		public int AsInt { get { return (int)AsDouble; } }
		public float AsFloat { get { return (float)AsDouble; } }
		public double AsDouble { get { return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0.0; } }
		/// <summary>
		/// Text other than true or false, in any letter case, counts as true when it is non-empty
		/// and not "0": "1" and "yes" are true, while "" and "0" are false.
		/// </summary>
		public bool AsBool { get { return bool.TryParse(Value, out bool b) ? b : !string.IsNullOrEmpty(Value) && Value != "0"; } }
		protected virtual bool IsNullish { get { return false; } }

		public static implicit operator JSONNode(string s) { return s == null ? null : new JSONValue(s, JSONValue.Kind.String); }
		public static implicit operator string(JSONNode n) { return n == null ? null : n.Value; }
		public static implicit operator JSONNode(int v) { return new JSONValue(v.ToString(CultureInfo.InvariantCulture), JSONValue.Kind.Number); }
		public static implicit operator JSONNode(float v) { return new JSONValue(v.ToString("R", CultureInfo.InvariantCulture), JSONValue.Kind.Number); }
		public static implicit operator JSONNode(double v) { return new JSONValue(v.ToString("R", CultureInfo.InvariantCulture), JSONValue.Kind.Number); }
		public static implicit operator JSONNode(bool v) { return new JSONValue(v ? "true" : "false", JSONValue.Kind.Boolean); }
		/// <summary>
		/// Lets a foreach over a node take JSONNode items directly from the key/value pairs it
		/// enumerates.
		/// </summary>
		public static implicit operator JSONNode(KeyValuePair<string, JSONNode> kvp) { return kvp.Value; }
		public static implicit operator int(JSONNode n) { return n == null ? 0 : n.AsInt; }
		public static implicit operator float(JSONNode n) { return n == null ? 0f : n.AsFloat; }
		public static implicit operator bool(JSONNode n) { return n != null && n.AsBool; }

		/// <summary>
		/// Nodes are equal only when they are the same instance or both nullish. A missing-key
		/// placeholder or a JSON null therefore == null, while two separate values with the same
		/// text are not equal.
		/// </summary>
		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b)) return true;
			bool a_null = ReferenceEquals(a, null) || a.IsNullish;
			bool b_null = b == null || (b is JSONNode bn && bn.IsNullish);
			return a_null && b_null;
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj; }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>
		/// JsonConvert.ToString adds the surrounding quotes and escapes the contents.
		/// </summary>
		internal static void Quote(System.Text.StringBuilder sb, string s) { sb.Append(JsonConvert.ToString(s)); }
	}

	public class JSONValue : JSONNode
	{
		public enum Kind { String, Number, Boolean, Null }
		string value;
		readonly Kind kind;
		public JSONValue(string value, Kind kind) { this.value = value; this.kind = kind; }
		public override string Value { get { return value; } set { this.value = value; } }
		protected override bool IsNullish { get { return kind == Kind.Null; } }
		internal override void Write(System.Text.StringBuilder sb)
		{
			if (kind == Kind.String) Quote(sb, value);
			else sb.Append(kind == Kind.Null ? "null" : value);
		}
	}

	// What a missing key gives: empty, equal to null, and attached to its parent once used as an array or object.
	class JSONLazy : JSONNode
	{
		readonly JSONNode parent;
		readonly string key;
		JSONNode made;
		public JSONLazy(JSONNode parent, string key) { this.parent = parent; this.key = key; }
		/// <summary>
		/// The getter is inherited from JSONNode, so root["a"]["b"] = 1 on an empty root creates
		/// object "a" in root and then sets "b" inside it.
		/// </summary>
		public override JSONNode this[string k] { set { if (made == null) made = AsObject; made[k] = value; } }
		/// <summary>
		/// A null key, which Add(item) passes, turns the placeholder into an array; a named key
		/// turns it into an object. Keeping the container in made sends later adds into the same
		/// container.
		/// </summary>
		public override void Add(string k, JSONNode item) { if (made == null) made = k == null ? (JSONNode)AsArray : AsObject; made.Add(k, item); }
		protected override bool IsNullish { get { return true; } }
		/// <summary>
		/// Each read of AsArray or AsObject builds a new empty container and stores it in the
		/// parent, replacing whatever an earlier read stored there.
		/// </summary>
		public override JSONArray AsArray { get { var a = new JSONArray(); parent[key] = a; return a; } }
		public override JSONObject AsObject { get { var o = new JSONObject(); parent[key] = o; return o; } }
		internal override void Write(System.Text.StringBuilder sb) { sb.Append("null"); }
	}

	public class JSONObject : JSONNode
	{
		readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();
		int IndexOf(string key) { return items.FindIndex(p => p.Key == key); }
		public override JSONNode this[string key]
		{
			get { int i = IndexOf(key); return i < 0 ? new JSONLazy(this, key) : items[i].Value; }
			// A new key is appended at the end, while replacing an existing key keeps its original
			// position in the written output.
			set { int i = IndexOf(key); if (i < 0) items.Add(new KeyValuePair<string, JSONNode>(key, value)); else items[i] = new KeyValuePair<string, JSONNode>(key, value); }
		}
		public override JSONNode this[int index] { get { return items[index].Value; } set { items[index] = new KeyValuePair<string, JSONNode>(items[index].Key, value); } }
		public override int Count { get { return items.Count; } }
		public override IEnumerable<string> Keys { get { return items.Select(p => p.Key).ToList(); } }
		public override bool HasKey(string key) { return IndexOf(key) >= 0; }
		/// <summary>
		/// A keyless add gets a fresh GUID key, so repeated adds never overwrite each other.
		/// </summary>
		public override void Add(string key, JSONNode item) { this[key ?? Guid.NewGuid().ToString()] = item; }
		/// <summary>
		/// Enumerates a copy, so the object can be changed inside a foreach.
		/// </summary>
		public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { return items.ToList().GetEnumerator(); }
		internal override void Write(System.Text.StringBuilder sb)
		{
			sb.Append('{');
			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0) sb.Append(',');
				Quote(sb, items[i].Key); sb.Append(':');
				if (items[i].Value == null) sb.Append("null"); else items[i].Value.Write(sb);
			}
			sb.Append('}');
		}
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> items = new List<JSONNode>();
		public override JSONNode this[int index] { get { return items[index]; } set { items[index] = value; } }
		public override int Count { get { return items.Count; } }
		public override void Add(string key, JSONNode item) { items.Add(item); }
		public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			// Items are yielded with empty keys, and working from a copy lets the array be changed
			// during enumeration.
			foreach (var item in items.ToList()) yield return new KeyValuePair<string, JSONNode>(string.Empty, item);
		}
		internal override void Write(System.Text.StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0) sb.Append(',');
				if (items[i] == null) sb.Append("null"); else items[i].Write(sb);
			}
			sb.Append(']');
		}
	}
}
