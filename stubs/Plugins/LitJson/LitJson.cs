// Replacement for LitJson (not served by a package registry here): JsonData and JsonMapper.ToObject,
// with the parsing handed to System.Text.Json. A missing key throws KeyNotFoundException and bad
// text JsonException, as the callers expect.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace LitJson
{
	public class JsonException : ApplicationException
	{
		public JsonException(string message, Exception inner) : base(message, inner) { }
	}

	public class JsonData : IDictionary
	{
		Dictionary<string, JsonData> m_Object;
		List<JsonData> m_Array;
		object m_Value;

		public bool IsObject { get { return m_Object != null; } }
		public bool IsArray { get { return m_Array != null; } }

		public int Count { get { return m_Object != null ? m_Object.Count : Array.Count; } }

		List<JsonData> Array { get { return m_Array ?? throw new InvalidOperationException("Instance of JsonData is not a list"); } }
		Dictionary<string, JsonData> Object { get { return m_Object ?? throw new InvalidOperationException("Instance of JsonData is not a dictionary"); } }

		public JsonData this[string key] { get { return Object[key]; } set { Object[key] = value; } }

		public JsonData this[int index] { get { return Array[index]; } set { Array[index] = value; } }

		public ICollection Keys { get { return Object.Keys; } }

		/// <summary>
		/// LitJson's casts throw InvalidCastException unless the stored value has that exact type.
		/// These convert whatever is held: a double 2.5 cast to int gives 2 by rounding to even,
		/// and a string "7" gives 7.
		/// </summary>
		public static explicit operator int(JsonData d) { return Convert.ToInt32(d.m_Value, CultureInfo.InvariantCulture); }
		public static explicit operator long(JsonData d) { return Convert.ToInt64(d.m_Value, CultureInfo.InvariantCulture); }
		public static explicit operator double(JsonData d) { return Convert.ToDouble(d.m_Value, CultureInfo.InvariantCulture); }
		public static explicit operator bool(JsonData d) { return (bool)d.m_Value; }
		public static explicit operator string(JsonData d) { return (string)d.m_Value; }

		internal static JsonData From(JsonElement e)
		{
			JsonData d = new JsonData();
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					d.m_Object = new Dictionary<string, JsonData>();
					foreach (JsonProperty p in e.EnumerateObject()) d.m_Object[p.Name] = From(p.Value);
					break;
				case JsonValueKind.Array:
					d.m_Array = new List<JsonData>();
					foreach (JsonElement item in e.EnumerateArray()) d.m_Array.Add(From(item));
					break;
				case JsonValueKind.String: d.m_Value = e.GetString(); break;
				case JsonValueKind.Number:
					if (e.TryGetInt32(out int i)) d.m_Value = i;
					else if (e.TryGetInt64(out long l)) d.m_Value = l;
					else d.m_Value = e.GetDouble();
					break;
				case JsonValueKind.True: d.m_Value = true; break;
				case JsonValueKind.False: d.m_Value = false; break;
				default: return null;
			}
			return d;
		}

		public string ToJson()
		{
			if (m_Object != null)
			{
				List<string> parts = new List<string>();
				foreach (KeyValuePair<string, JsonData> p in m_Object)
					parts.Add(JsonSerializer.Serialize(p.Key) + ":" + (p.Value == null ? "null" : p.Value.ToJson()));
				return "{" + string.Join(",", parts) + "}";
			}
			if (m_Array != null) return "[" + string.Join(",", m_Array.ConvertAll(v => v == null ? "null" : v.ToJson())) + "]";
			if (m_Value is string s) return JsonSerializer.Serialize(s);
			if (m_Value is bool b) return b ? "true" : "false";
			return ToString();
		}

		public override string ToString()
		{
			// Objects and arrays print as their JSON text here, whereas LitJson's ToString returns
			// only a type label for them.
			if (m_Object != null || m_Array != null) return ToJson();
			if (m_Value is double v) return v.ToString("R", CultureInfo.InvariantCulture);
			return Convert.ToString(m_Value, CultureInfo.InvariantCulture);
		}

		// IDictionary, for the callers that ask Contains(key)
		public bool Contains(object key) { return Object.ContainsKey((string)key); }
		object IDictionary.this[object key] { get { return Object[(string)key]; } set { Object[(string)key] = (JsonData)value; } }
		ICollection IDictionary.Values { get { return Object.Values; } }
		bool IDictionary.IsFixedSize { get { return false; } }
		bool IDictionary.IsReadOnly { get { return false; } }
		void IDictionary.Add(object key, object value) { Object.Add((string)key, (JsonData)value); }
		void IDictionary.Clear() { Object.Clear(); }
		void IDictionary.Remove(object key) { Object.Remove((string)key); }
		IDictionaryEnumerator IDictionary.GetEnumerator() { return ((IDictionary)Object).GetEnumerator(); }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }
		void ICollection.CopyTo(System.Array array, int index) { ((ICollection)Object).CopyTo(array, index); }
		IEnumerator IEnumerable.GetEnumerator() { return m_Array != null ? m_Array.GetEnumerator() : ((IEnumerable)Object).GetEnumerator(); }
	}

	public static class JsonMapper
	{
		public static JsonData ToObject(string json)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					return JsonData.From(doc.RootElement);
			}
			catch (Exception e) when (e is System.Text.Json.JsonException || e is ArgumentNullException)
			{
				throw new JsonException("Invalid JSON text", e);
			}
		}
	}
}
