// Stand-in for the maker's plug-in SDK (Plugin.Sdk, not served): only what the plug-in calls.
namespace Plugin.Sdk.Extensions
{
    using Newtonsoft.Json;

    /// <summary>JSON helpers (Newtonsoft.Json with its default settings).</summary>
    public static class JsonExtensions
    {
        /// <summary>Serializes the object to JSON.</summary>
        /// <param name="value">The object.</param>
        /// <param name="formatting">The formatting of the JSON text.</param>
        /// <returns>The JSON text.</returns>
        public static string ToJson(this object value, Formatting formatting = Formatting.None)
            => JsonConvert.SerializeObject(value, formatting);

        /// <summary>Deserializes an object of type <typeparamref name="T"/> from JSON.</summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="json">The JSON text.</param>
        /// <returns>The object.</returns>
        public static T GetObjectFromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
