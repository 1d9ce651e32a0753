namespace LanteLorLibrary.Command
{
    /// <summary>
    /// Asks the app to shut down once no health check is running (sent by the update service).
    /// </summary>
    public class CloseAppCommand : ICommand
    {
        /// <summary>Milliseconds to wait between checks for a running health check.</summary>
        public const int DefaultCloseCommandInterval = 5000;

        public CommandType Type => CommandType.CloseApp;
        public string CallingProcessFileName { get; set; }
        public int CloseCommandInterval { get; set; } = DefaultCloseCommandInterval;
    }
}
