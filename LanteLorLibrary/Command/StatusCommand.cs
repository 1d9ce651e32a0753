using System;

namespace LanteLorLibrary.Command
{
    /// <summary>
    /// Asks the app to fetch the endpoint's health status from the status URI and show what needs action.
    /// </summary>
    public class StatusCommand : ICommand
    {
        public CommandType Type => CommandType.Status;
        public Uri StatusUri { get; set; }
    }
}
