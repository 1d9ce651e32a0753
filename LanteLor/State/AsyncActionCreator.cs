using System;
using System.Threading.Tasks;
using LanteLor.State;

namespace Redux
{
    // Async Actions
    public delegate Task AsyncActionCreator<TState>(Dispatcher dispatcher, Func<TState> getState);

    public static class AsyncActionCreatorExtensions
    {
        /// <summary>
        /// Runs an async action creator against the store's dispatcher and state.
        /// </summary>
        public static Task Dispatch<TState>(this IStore<TState> store, AsyncActionCreator<TState> actionCreator)
        {
            // The store's methods go in as delegates, so every getState call reads the state
            // current at that moment.
            return actionCreator(store.Dispatch, store.GetState);
        }
    }
}
