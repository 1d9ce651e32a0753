/*
 * Redux action that carries an application version string, set once through its constructor.
 */
using Redux;

namespace LanteLor.State.Actions
{
    public class ApplicationVersionAction : IAction
    {
        public string ApplicationVersion { get; private set; }

        public ApplicationVersionAction(string version)
        {
            ApplicationVersion = version;
        }
    }
}
