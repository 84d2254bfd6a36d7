// Replacement for Prime31's Json helper: jsonEncode hands the work on to System.Text.Json.
using System.Text.Json;

namespace Prime31
{
	public static class Json
	{
		static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static string jsonEncode(object obj) { return JsonSerializer.Serialize(obj, s_Options); }
	}
}
