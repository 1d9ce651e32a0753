namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// The local TCP connections and the processes that own them.
    /// </summary>
    public interface IConnectionService
    {
    }
}
