/*
 * Names each kind of ICommand; every command class returns its own member.
 */
namespace LanteLorLibrary.Command
{
    public enum CommandType
    {
        HealthReport,
        Status,
        CloseApp,
        NotifyUpdate,
        Register,
        ValnovanConnectAlert
    }
}
