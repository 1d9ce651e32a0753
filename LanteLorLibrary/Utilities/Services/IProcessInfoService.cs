namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Facts about another process, by its id.
    /// </summary>
    public interface IProcessInfoService
    {
        /// <summary>The full path of the process's executable, or null if it cannot be had.</summary>
        string GetProcessImagePath(int processId);
    }
}
