/*
 * Redux action delivering a RemediationResources object, stored by reference exactly as the
 * constructor receives it.
 */
using LanteLor.Models;
using Redux;

namespace LanteLor.State.Actions
{
    public class SetRemediationResourcesAction : IAction
    {
        public RemediationResources RemediationResources { get; private set; }

        public SetRemediationResourcesAction(RemediationResources resources)
        {
            RemediationResources = resources;
        }
    }
}
