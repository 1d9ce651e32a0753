/*
 * Redux action delivering a HealthStatusResources object, stored by reference exactly as the
 * constructor receives it.
 */
using LanteLor.Models;
using Redux;

namespace LanteLor.State.Actions
{
    public class SetHealthStatusResourcesAction : IAction
    {
        public HealthStatusResources HealthStatusResources { get; private set; }

        public SetHealthStatusResourcesAction(HealthStatusResources resources)
        {
            HealthStatusResources = resources;
        }
    }
}
