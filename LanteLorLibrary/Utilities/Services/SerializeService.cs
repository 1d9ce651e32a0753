/*
 * Converts between UTF-8 JSON bytes and objects with DataContractJsonSerializer. Reading takes its
 * type from the type argument, and writing takes it from the value's runtime type.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace LanteLorLibrary.Utilities.Services
{
    public class SerializeService : ISerializeService
    {
        public T ReadObjectFromBytes<T>(byte[] json)
        {
            using (var stream = new MemoryStream(json))
            {
                // JSON objects read into dictionaries too (the vendor's status answer keys its messages by entity)
                var settings = new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true };
                return (T)new DataContractJsonSerializer(typeof(T), settings).ReadObject(stream);
            }
        }

        public string WriteObjectToString(object value)
        {
            using (var stream = new MemoryStream())
            {
                // Because the runtime type is used, a value passed as a base type is written with
                // its derived members. Default settings are used here, so dictionaries are written
                // in the key/value array format rather than the simple format used for reading.
                new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
