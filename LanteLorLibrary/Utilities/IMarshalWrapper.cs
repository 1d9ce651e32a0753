namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// The parts of <see cref="System.Runtime.InteropServices.Marshal"/> the library uses.
    /// </summary>
    public interface IMarshalWrapper
    {
        int GetLastWin32Error();
    }
}
