/*
 * Redux action that carries an application name string, set once by the constructor.
 */
using Redux;

namespace LanteLor.State.Actions
{
    public class ApplicationNameAction : IAction
    {
        public string ApplicationName { get; private set; }

        public ApplicationNameAction(string name)
        {
            ApplicationName = name;
        }
    }
}
