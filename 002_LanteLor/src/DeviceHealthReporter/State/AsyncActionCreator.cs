using System;
using System.Threading.Tasks;
using LanteLor.State;

namespace Redux
{
    // Async Actions
    public delegate Task AsyncActionCreator<TState>(Dispatcher dispatcher, Func<TState> getState);
}
