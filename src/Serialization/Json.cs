using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace AT.Helpers.Serialization
{
    /// <summary>
    /// Utility class to standardize serialization within the application
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Various reasons for serialization
        /// </summary>
        [Flags]
        public enum JsonSerializationPurpose
        {
            /// <summary>
            /// To serialize or deserialize for purpose of reinstantiating an object, where all type information is preserved
            /// </summary>
            Reinstantiation = 1,

            /// <summary>
            /// To serialize for purpose of user readability
            /// </summary>
            UserReadability = 2,

            /// <summary>
            /// To serialize or deserialize for purpose of reinstantiating an object, and being readable, where all type information is preserved
            /// </summary>
            UserReadabilityAndReinstantiation = Reinstantiation + UserReadability
        }

        /// <summary>
        /// Serializes values according to the specified purpose
        /// </summary>
        /// <param name="obj">Object to be serialized</param>
        /// <param name="purpose">Reason for serialization</param>
        /// <returns>Serialized string</returns>
        public static string ToJson(object obj, JsonSerializationPurpose purpose)
        {
            var settings = new JsonSerializerSettings();

            // Purpose is a flag set. UserReadabilityAndReinstantiation turns on both the type
            // names and the indentation.
            if ((purpose & JsonSerializationPurpose.Reinstantiation) > 0)
                settings.TypeNameHandling = TypeNameHandling.All;
            else
                settings.TypeNameHandling = TypeNameHandling.None;

            if ((purpose & JsonSerializationPurpose.UserReadability) > 0)
                settings.Formatting = Formatting.Indented;
            else
                settings.Formatting = Formatting.None;

            return JsonConvert.SerializeObject(obj, settings);
        }

        /// <summary>
        /// Deserializes a string into an object of specified original type.<br />
        /// Assumes a prior serialization with UserReadabilityAndReinstantiation purpose.
        /// </summary>
        /// <typeparam name="T">The expected type after deserializing.</typeparam>
        /// <param name="value">String containing serialized object.</param>
        /// <returns>Object with type T.</returns>
        public static T FromJson<T>(string value)
        {
            var settings = new JsonSerializerSettings();
            // Type names are always read, whichever purpose was used to serialize.
            settings.TypeNameHandling = TypeNameHandling.All;

            return JsonConvert.DeserializeObject<T>(value, settings);
        }

        /// <summary>
        /// Clones an object via serialization and deserialization.
        /// </summary>
        /// <typeparam name="T">Type of which to clone.</typeparam>
        /// <param name="value">Object to be cloned.</param>
        /// <returns>Cloned object, that is not the same reference of value.</returns>
        public static T Clone<T>(T value)
        {
            // The round trip uses compact JSON. Only the members the serializer writes and reads
            // are carried into the clone.
            return FromJson<T>(ToJson(value, JsonSerializationPurpose.Reinstantiation));
        }
    }
}
