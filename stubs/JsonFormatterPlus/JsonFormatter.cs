// Stand-in for JsonFormatterPlus: JsonFormatter.Minify parses the JSON and writes it back without whitespace.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFormatterPlus
{
	public static class JsonFormatter
	{
		public static string Minify(string json)
		{
			if (string.IsNullOrWhiteSpace(json))
				return json;
			using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
				return JToken.ReadFrom(reader).ToString(Formatting.None);
		}
	}
}
