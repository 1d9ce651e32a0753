namespace LanteLorLibrary.Health
{
    /// <summary>
    /// Health check data for the app's screens. The app declares a field of this type and uses nothing of it.
    /// </summary>
    public class HealthCheckUiData
    {
    }
}
