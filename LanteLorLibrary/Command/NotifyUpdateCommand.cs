namespace LanteLorLibrary.Command
{
    /// <summary>
    /// Asks the app to show the update notification (sent by the update service).
    /// </summary>
    public class NotifyUpdateCommand : ICommand
    {
        public CommandType Type => CommandType.NotifyUpdate;
    }
}
