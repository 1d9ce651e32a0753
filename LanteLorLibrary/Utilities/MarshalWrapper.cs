/*
 * Passes the last Win32 error code from Marshal through IMarshalWrapper.
 */
using System.Runtime.InteropServices;

namespace LanteLorLibrary.Utilities
{
    public class MarshalWrapper : IMarshalWrapper
    {
        public int GetLastWin32Error()
        {
            return Marshal.GetLastWin32Error();
        }
    }
}
