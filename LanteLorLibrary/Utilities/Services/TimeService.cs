/*
 * Reads the system clock in UTC through the ITimeService interface.
 */
using System;

namespace LanteLorLibrary.Utilities.Services
{
    public class TimeService : ITimeService
    {
        public DateTime UtcNow => DateTime.UtcNow;
    }
}
