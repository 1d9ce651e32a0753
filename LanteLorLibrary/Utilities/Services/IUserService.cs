namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// The user signed in at the console, and a salt kept per user to hash identifiers with.
    /// </summary>
    public interface IUserService
    {
        /// <summary>Returns the user's salt; makes and stores a new one when there is none.</summary>
        string GetAndStoreSalt();

        /// <summary>The name (without domain) of the user signed in at the console.</summary>
        string GetCurrentUserName();

        /// <summary>Whether the user's account requires a password.</summary>
        bool IsPasswordSet(string userName);
    }
}
