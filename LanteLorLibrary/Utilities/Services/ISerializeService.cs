namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// JSON (de)serialization of [DataContract] types.
    /// </summary>
    public interface ISerializeService
    {
        T ReadObjectFromBytes<T>(byte[] json);

        string WriteObjectToString(object value);
    }
}
