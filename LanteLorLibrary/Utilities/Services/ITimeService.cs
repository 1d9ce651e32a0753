using System;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// The clock.
    /// </summary>
    public interface ITimeService
    {
        DateTime UtcNow { get; }
    }
}
