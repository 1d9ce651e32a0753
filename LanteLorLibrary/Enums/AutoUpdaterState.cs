namespace LanteLorLibrary.Enums
{
    /// <summary>
    /// The state of the automatic updater (the "LanteLorUpdateService" Windows service and its registry switch).
    /// </summary>
    public enum AutoUpdaterState
    {
        /// <summary>The updater service is not installed, so automatic updates cannot be switched on.</summary>
        DISABLED,
        ENABLED,
        DISABLED_BY_USER
    }
}
