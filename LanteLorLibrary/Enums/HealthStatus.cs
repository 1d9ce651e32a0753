namespace LanteLorLibrary.Enums
{
    /// <summary>
    /// The state of one health item. Its name is part of the localisation keys ("HealthStatus_" + entity + status).
    /// </summary>
    public enum HealthStatus
    {
        Ok,
        Critical
    }
}
