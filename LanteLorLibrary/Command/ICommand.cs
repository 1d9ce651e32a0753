namespace LanteLorLibrary.Command
{
    /// <summary>
    /// A command parsed from a launch URI or from a request to the app's local HTTP(S) server.
    /// </summary>
    public interface ICommand
    {
        CommandType Type { get; }
    }
}
