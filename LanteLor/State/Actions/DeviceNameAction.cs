/*
 * Redux action that carries a device name string fixed at construction.
 */
using Redux;

namespace LanteLor.State.Actions
{
    public class DeviceNameAction : IAction
    {
        public string DeviceName { get; private set; }

        public DeviceNameAction(string name)
        {
            DeviceName = name;
        }
    }
}
