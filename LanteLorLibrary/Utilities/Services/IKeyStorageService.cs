namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Keeps key blobs: the computer key of an akey (ukey null) and the user key of an (akey, ukey) pair.
    /// </summary>
    public interface IKeyStorageService
    {
        void StoreKey(string akey, string ukey, byte[] keyBlob);

        /// <summary>
        /// The stored blob, or null when there is none.
        /// </summary>
        byte[] LoadKey(string akey, string ukey);

        /// <summary>
        /// Deletes the blob; false when there was none.
        /// </summary>
        bool DeleteKey(string akey, string ukey);
    }
}
