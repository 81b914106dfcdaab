// Stand-in for PlayFab's bundled JSON helpers (PlayFab.Json.JsonConvert, PlayFab.SimpleJson): hand on to Newtonsoft.Json.
namespace PlayFab.Json
{
	public static class JsonConvert
	{
		public static string SerializeObject(object value) { return global::Newtonsoft.Json.JsonConvert.SerializeObject(value); }
		public static T DeserializeObject<T>(string json) { return global::Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json); }
	}
}

namespace PlayFab
{
	public static class SimpleJson
	{
		public static T DeserializeObject<T>(string json) { return global::Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json); }
	}
}
