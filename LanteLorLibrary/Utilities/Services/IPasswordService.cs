namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Whether the user signed in at the console has a password.
    /// </summary>
    public interface IPasswordService
    {
        bool IsPasswordSet();
    }
}
