/*
 * Defines the store's state tree: the root AppState holds health, remediation, menu, resource,
 * close and identity slices, plus the small HealthState and RemediationState holder types.
 * AppStateReducer builds a new root for each action, so the defaults set here only describe the
 * store's starting state.
 */
namespace LanteLor.State
{
    using System.Collections.Generic;
    using Actions;
    using static LanteLor.Components.NavigationFlyout;
    using LanteLor.Models;
    using LanteLor.Resources;
    using LanteLorLibrary.Health;
    using LanteLorLibrary.Web;
    using LanteLorLibrary.Remediation.RemediationEntities;
    using Redux;

    public class AppState
    {
        public HealthState HealthState { get; set; }
        public RemediationState RemediationState { get; set; }
        public MenuState MenuState { get; set; }
        public RemediationResources RemediationResources { get; set; }

        public CloseAppState CloseAppState { get; set; }

        public bool WasNotifiedOfUpdate { get; set; }

        public HealthStatusResources HealthStatusResources { get; set; }

        public ValnovanConnectStatus ValnovanConnectStatus { get; set; }

        public string DeviceName { get; set; }

        public string ApplicationName { get; set; }

        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Every slice except ValnovanConnectStatus gets a non-null start value, because reducers
        /// read members of the old slices (such as oldState.HealthCheckData and state.FlyoutItems)
        /// on the first action. In Execute this constructor runs before the object initializer,
        /// which then overwrites each of these defaults.
        /// </summary>
        public AppState()
        {
            this.HealthState = new HealthState();
            this.RemediationState = new RemediationState();
            this.MenuState = new MenuState();
            this.RemediationResources = new RemediationResources();
            this.HealthStatusResources = new HealthStatusResources();
            this.DeviceName = "";
            this.ApplicationName = "";
            this.ApplicationVersion = "";
            this.CloseAppState = new CloseAppState();
            this.WasNotifiedOfUpdate = false;
            this.ValnovanConnectStatus = null;
        }
    }

    public class HealthState
    {
        public IHealthCheckData HealthCheckData { get; set; }
        /// <summary>
        /// PerformHealthCheckAction sets this to true and HealthCheckAction sets it to false;
        /// CloseApp polls it to wait out a running check.
        /// </summary>
        public bool PerformingHealthCheck { get; set; }

        public HealthState() { }
    }

    /// <summary>
    /// There is no constructor, so a new instance has all four members null. That is the same value
    /// that ClearRemediationStateAction produces.
    /// </summary>
    public class RemediationState
    {
        public IList<RemediationEntity> Failures { get; set; }
        public string HelpdeskText { get; set; }
        public string RequiredVersion { get; set; }

        public Dictionary<RemediationEntity, string> RemediationMessages { get; set; }
    }
}
