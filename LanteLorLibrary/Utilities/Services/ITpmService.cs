namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Key operations of the TPM. A key leaves the TPM only as an opaque blob, which the TPM takes back to use it.
    /// </summary>
    public interface ITpmService
    {
        /// <summary>
        /// Makes an RSA-2048 key pair and returns its blob.
        /// </summary>
        byte[] CreateKey();

        /// <summary>
        /// The public key of a key blob, base64.
        /// </summary>
        string GetPublicKey(byte[] keyBlob);

        /// <summary>
        /// Signs data with a key blob: RSA PKCS#1 v1.5 over SHA-256.
        /// </summary>
        byte[] Sign(byte[] keyBlob, byte[] data);
    }
}
