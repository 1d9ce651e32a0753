namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Remembers for an hour whether a user's account requires a password, so that the account is not asked on every check.
    /// </summary>
    public interface IPasswordPresenceCache
    {
        bool IsPasswordSet(string userName);
    }
}
