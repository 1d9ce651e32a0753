/*
 * Read-only view of the appcast root, exposing the application entry.
 */
namespace AutoUpdateService.Appcast
{
    public interface IAppcastDataModel
    {
        ApplicationDataModel Application { get; }
    }
}
