namespace LanteLorLibrary.Enums
{
    /// <summary>
    /// Result of comparing a file's Authenticode signer with the signer of the running app.
    /// </summary>
    public enum AuthenticodeCertCheckResult
    {
        /// <summary>Both are validly signed by the same publisher.</summary>
        Success,

        /// <summary>The file is unsigned, its signature is invalid, or its signer differs from the app's.</summary>
        Fail,

        /// <summary>The running app itself is unsigned or its signature is invalid.</summary>
        UpdaterUnsignedOrInvalid
    }
}
