// Stand-in for the fastJSON library, which NuGet does not serve here: the one call the login
// module makes, handed on to Newtonsoft.Json.
namespace fastJSON
{
    public static class JSON
    {
        public static T ToObject<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
    }
}
