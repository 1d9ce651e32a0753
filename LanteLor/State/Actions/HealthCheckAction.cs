/*
 * Redux action wrapping an IHealthCheckData result; the reference is stored as given, without
 * copying.
 */
using LanteLorLibrary.Health;
using Redux;

namespace LanteLor.State.Actions
{
    public class HealthCheckAction : IAction
    {
        public IHealthCheckData Data { get; private set; }

        public HealthCheckAction(IHealthCheckData data)
        {
            Data = data;
        }
    }
}
