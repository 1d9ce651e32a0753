/*
 * Computes the next AppState from the previous one and an action. Execute hands each slice,
 * together with the same action, to its own reducer and gathers the results into a new root, so
 * one action can change several slices at once. HealthCheckAction is one example: it updates the
 * health data, the performing flag and the device name. Most reducers return either a new value or
 * the old reference unchanged. MenuStateReducer is different, because it edits the existing
 * collection in place.
 */
namespace LanteLor.State
{
    using System;
    using System.Linq;
    using Actions;
    using Common.Logging;
    using LanteLor.Models;
    using LanteLorLibrary.Health;
    using LanteLorLibrary.Web;
    using LanteLorLibrary.Remediation.RemediationEntities;
    using Redux;

    public static class AppStateReducer
    {
        private static ILog logger = LogManager.GetLogger("AppStateReducer");
        /// <summary>
        /// Every property of the new root is assigned here. Adding a slice to AppState without
        /// adding a line here would reset that slice to its constructor default on every action.
        /// </summary>
        public static AppState Execute(AppState oldState, IAction action)
        {
            logger.Debug($"reducer processing action [{action.GetType().Name}]");
            return new AppState
            {
                HealthState = HealthStateReducer(oldState.HealthState, action),
                RemediationState = RemediationStateReducer(oldState.RemediationState, action),
                RemediationResources = RemediationResourcesReducer(oldState.RemediationResources, action),
                HealthStatusResources = HealthStatusResourceReducer(oldState.HealthStatusResources, action),
                DeviceName = DeviceNameReducer(oldState.DeviceName, action),
                ApplicationName = ApplicationNameReducer(oldState.ApplicationName, action),
                ApplicationVersion = ApplicationVersionReducer(oldState.ApplicationVersion, action),
                CloseAppState = CloseApplicationReducer(oldState.CloseAppState, action),
                WasNotifiedOfUpdate = NotifyUpdateReducer(oldState.WasNotifiedOfUpdate, action),
                MenuState = MenuStateReducer(oldState.MenuState, action),
                ValnovanConnectStatus = ValnovanConnectStatusReducer(oldState.ValnovanConnectStatus, action),
            };
        }

        /// <summary>
        /// Builds a new HealthState for each action, even when neither field changes.
        /// </summary>
        public static HealthState HealthStateReducer(HealthState oldState, IAction action)
        {
            logger.Debug($"reducer processing health state [{action.GetType().Name}]");
            return new HealthState
            {
                HealthCheckData = HealthCheckReducer(oldState.HealthCheckData, action),
                PerformingHealthCheck = PerformingHealthCheckReducer(oldState.PerformingHealthCheck, action)
            };
        }

        /// <summary>
        /// An action that is neither of these two types leaves the flag as it was.
        /// </summary>
        public static bool PerformingHealthCheckReducer(bool oldState, IAction action)
        {
            var newState = oldState;
            if (action is PerformHealthCheckAction)
            {
                newState = true;
            }
            else if (action is HealthCheckAction)
            {
                newState = false;
            }
            return newState;
        }

        /// <summary>
        /// An ActionRequiredAction replaces the whole slice with the action's values. No field is
        /// merged with the previous failures.
        /// </summary>
        public static RemediationState RemediationStateReducer(RemediationState oldState, IAction action)
        {
            switch (action)
            {
                case ActionRequiredAction remediationAction:
                    return new RemediationState
                    {
                        Failures = remediationAction.Failures,
                        HelpdeskText = remediationAction.HelpdeskText,
                        RequiredVersion = remediationAction.RequiredVersion,
                        RemediationMessages = remediationAction.RemediationMessages
                    };
                case ClearRemediationStateAction _:
                    return new RemediationState
                    {
                        Failures = null,
                        HelpdeskText = null,
                        RequiredVersion = null,
                        RemediationMessages = null
                    };
                // Returns the same instance, so unrelated actions keep the old remediation data by
                // reference.
                default:
                    return oldState;
            }
        }

        /// <summary>
        /// Passes the old data to the new data's Merge instead of replacing it outright. Before the
        /// first HealthCheckAction, oldData is null, because the HealthState constructor leaves it
        /// unset.
        /// </summary>
        public static IHealthCheckData HealthCheckReducer(IHealthCheckData oldData, IAction action)
        {
            if (action is HealthCheckAction healthCheckAction)
            {
                return healthCheckAction.Data.Merge(oldData);
            }

            return oldData;
        }

        public static RemediationResources RemediationResourcesReducer(RemediationResources oldState, IAction action)
        {
            if (action is SetRemediationResourcesAction resourcesAction)
            {
                return resourcesAction.RemediationResources;
            }

            return oldState;
        }

        public static HealthStatusResources HealthStatusResourceReducer(HealthStatusResources oldState, IAction action)
        {
            if (action is SetHealthStatusResourcesAction resourcesAction)
            {
                return resourcesAction.HealthStatusResources;
            }

            return oldState;
        }

        /// <summary>
        /// A HealthCheckAction whose Data is null sets the device name to null rather than keeping
        /// the old name.
        /// </summary>
        public static string DeviceNameReducer(string oldState, IAction action)
        {
            if (action is HealthCheckAction healthCheckAction)
            {
                return healthCheckAction.Data?.DeviceName;
            }
            else if (action is DeviceNameAction deviceNameAction)
            {
                return deviceNameAction.DeviceName;
            }

            return oldState;
        }

        public static string ApplicationNameReducer(string oldState, IAction action)
        {
            if (action is ApplicationNameAction appAction)
            {
                return appAction.ApplicationName;
            }

            return oldState;
        }

        public static string ApplicationVersionReducer(string oldState, IAction action)
        {
            if (action is ApplicationVersionAction appAction)
            {
                return appAction.ApplicationVersion;
            }

            return oldState;
        }

        /// <summary>
        /// NumberOfAttempts comes from CloseApp. It is 0 when no check was running. If a check runs
        /// the whole time, CloseApp waits through 11 delays, and the final failed test still
        /// increments the counter, so the value is 12.
        /// </summary>
        public static CloseAppState CloseApplicationReducer(CloseAppState oldState, IAction action)
        {
            if (action is CloseApplicationAction closeAction)
            {
                return new CloseAppState
                {
                    NumberOfAttempts = closeAction.NumberOfAttempts,
                    CloseApplicationCalled = true
                };
            }

            return oldState;
        }

        public static bool NotifyUpdateReducer(bool oldState, IAction action)
        {
            if (action is NotifyUpdateAction notifyUpdateAction)
            {
                return notifyUpdateAction.WasNotified;
            }

            return oldState;
        }

        /// <summary>
        /// Unlike the other reducers, this one mutates the existing ObservableCollection. The
        /// replacement raises a change notification on the same collection instance that every
        /// later AppState shares.
        /// </summary>
        public static MenuState MenuStateReducer(MenuState state, IAction action)
        {
            if (action is MenuItemUpdateAction updateAction)
            {
                try
                {
                    // Only the first item whose Tag matches is updated.
                    var item = state.FlyoutItems.FirstOrDefault(i => i.Tag == updateAction.ItemTag);
                    // When no tag matches, item is null and IndexOf returns -1, so the indexer
                    // assignment below throws. The catch then logs the error and leaves the menu
                    // unchanged.
                    var currentItemIndex = state.FlyoutItems.IndexOf(item);
                    state.FlyoutItems[currentItemIndex] = FlyoutItem.Apply(item, updateAction.Update);
                }
                catch (Exception ex)
                {
                    logger.Error($"Error reducing menu state", ex);
                }
            }

            return state;
        }

        public static ValnovanConnectStatus ValnovanConnectStatusReducer(ValnovanConnectStatus oldState, IAction action)
        {
            if (action is ValnovanConnectStatusAction connectStatusAction)
            {
                return connectStatusAction.ValnovanConnectStatus;
            }

            return oldState;
        }
    }
}
