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
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        public string WriteObjectToString(object value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
