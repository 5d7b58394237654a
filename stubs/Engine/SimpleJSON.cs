// Stand-in for SimpleJSON: a small node type over System.Text.Json. Text that isn't JSON (an empty
// reply too) parses to null. A missing key gives a node that equals null, counts 0, reads 0 as a
// number and null as a string; a JSON null reads "null".
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			try { return new JSONNode(JsonNode.Parse(aJSON), false); }
			catch (System.Exception) { return null; }
		}
	}

	public class JSONNode
	{
		readonly JsonNode node;
		readonly bool missing;

		internal JSONNode(JsonNode node, bool missing)
		{
			this.node = node;
			this.missing = missing;
		}

		public JSONNode this[string aKey] => node is JsonObject o && o.TryGetPropertyValue(aKey, out JsonNode v) ? new JSONNode(v, false) : new JSONNode(null, true);
		public JSONNode this[int aIndex] => node is JsonArray a && aIndex >= 0 && aIndex < a.Count ? new JSONNode(a[aIndex], false) : new JSONNode(null, true);
		public int Count => node is JsonArray a ? a.Count : node is JsonObject o ? o.Count : 0;

		public string Value => missing ? null : node == null ? "null"
			: node is JsonValue v && v.TryGetValue(out string s) ? s : node.ToJsonString();

		public double AsDouble => double.TryParse(missing ? null : Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
		public int AsInt => (int)AsDouble;
		public float AsFloat => (float)AsDouble;

		public static implicit operator string(JSONNode d) => ReferenceEquals(d, null) ? null : d.Value;
		public static bool operator ==(JSONNode a, object b) => b == null ? ReferenceEquals(a, null) || a.missing : ReferenceEquals(a, b);
		public static bool operator !=(JSONNode a, object b) => !(a == b);
		public override bool Equals(object obj) => ReferenceEquals(this, obj);
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => Value;
	}
}
