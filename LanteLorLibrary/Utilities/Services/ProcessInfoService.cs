/*
 * Looks up the full executable path of a process by id through the Win32 wrapper, logging the last
 * Win32 error when the lookup returns null. Either wrapper falls back to its default
 * implementation when null is passed.
 */
using Common.Logging;

namespace LanteLorLibrary.Utilities.Services
{
    public class ProcessInfoService : IProcessInfoService
    {
        private static readonly ILog logger = LogManager.GetLogger<ProcessInfoService>();

        private readonly IWin32Wrapper Win32Wrapper;
        private readonly IMarshalWrapper MarshalWrapper;

        /// <param name="win32Wrapper">optional; a <see cref="Utilities.Win32Wrapper"/> by default</param>
        /// <param name="marshalWrapper">optional; a <see cref="Utilities.MarshalWrapper"/> by default</param>
        public ProcessInfoService(IWin32Wrapper win32Wrapper, IMarshalWrapper marshalWrapper)
        {
            Win32Wrapper = win32Wrapper ?? new Win32Wrapper();
            MarshalWrapper = marshalWrapper ?? new MarshalWrapper();
        }

        public string GetProcessImagePath(int processId)
        {
            var path = Win32Wrapper.QueryFullProcessImageName(processId);
            // A null path is returned to the caller as is. The error code is read inside the log
            // message, right after the query.
            if (path == null)
            {
                logger.Error($"Unable to get the image path of process {processId} (error {MarshalWrapper.GetLastWin32Error()})");
            }
            return path;
        }
    }
}
