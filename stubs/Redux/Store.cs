// Stands in for the Redux.NET 2.0.0 package (namespace Redux), which no registry here serves.
// The store reduces under a lock, then publishes the new state to its subscribers; a new
// subscriber gets the current state at once.
using System;
using System.Reactive.Subjects;

namespace Redux
{
    /// <summary>
    /// Marker for everything that can be dispatched to a store.
    /// </summary>
    public interface IAction
    {
    }

    public delegate IAction Dispatcher(IAction action);

    public delegate TState Reducer<TState>(TState previousState, IAction action);

    public delegate Func<Dispatcher, Dispatcher> Middleware<TState>(IStore<TState> store);

    public interface IStore<TState> : IObservable<TState>
    {
        IAction Dispatch(IAction action);

        TState GetState();
    }

    public class Store<TState> : IStore<TState>
    {
        private readonly object syncRoot = new object();
        private readonly Dispatcher dispatcher;
        private readonly Reducer<TState> reducer;
        private readonly ReplaySubject<TState> stateSubject = new ReplaySubject<TState>(1);
        private TState lastState;

        public Store(Reducer<TState> reducer, TState initialState = default(TState), params Middleware<TState>[] middlewares)
        {
            this.reducer = reducer;
            this.lastState = initialState;
            this.dispatcher = this.ApplyMiddlewares(middlewares);
            this.stateSubject.OnNext(this.lastState);
        }

        public IAction Dispatch(IAction action)
        {
            return this.dispatcher(action);
        }

        public TState GetState()
        {
            return this.lastState;
        }

        public IDisposable Subscribe(IObserver<TState> observer)
        {
            return this.stateSubject.Subscribe(observer);
        }

        private Dispatcher ApplyMiddlewares(Middleware<TState>[] middlewares)
        {
            Dispatcher next = this.InnerDispatch;
            foreach (var middleware in middlewares)
            {
                next = middleware(this)(next);
            }
            return next;
        }

        private IAction InnerDispatch(IAction action)
        {
            lock (this.syncRoot)
            {
                this.lastState = this.reducer(this.lastState, action);
            }
            this.stateSubject.OnNext(this.lastState);
            return action;
        }
    }
}
