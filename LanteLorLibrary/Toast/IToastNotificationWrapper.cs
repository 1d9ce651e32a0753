namespace LanteLorLibrary.Toast
{
    /// <summary>
    /// The seam around the Windows toast notification API.
    /// </summary>
    public interface IToastNotificationWrapper
    {
        /// <summary>
        /// Shows a toast; a toast with the same group and tag replaces the earlier one.
        /// </summary>
        /// <param name="toastXml">the toast content in the Windows toast XML schema</param>
        /// <returns>whether the toast was shown</returns>
        bool Show(string toastXml, string group, string tag);
    }
}
