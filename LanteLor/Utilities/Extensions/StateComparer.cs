using System.Collections.Generic;

namespace LanteLor.Utilities.Extensions
{
    /// <summary>
    /// Key for DistinctUntilChanged: equal while it wraps the same state slice.
    /// The reducers hand back the same slice object until an action changes it.
    /// </summary>
    public class StateComparer<T> : System.IEquatable<StateComparer<T>>
    {
        private readonly T state;

        public StateComparer(T state)
        {
            this.state = state;
        }

        public bool Equals(StateComparer<T> other)
        {
            // Uses T's default equality. For a reference type without its own Equals, a new slice
            // object with equal content counts as a change.
            return other != null && EqualityComparer<T>.Default.Equals(this.state, other.state);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as StateComparer<T>);
        }

        public override int GetHashCode()
        {
            // A null state hashes to 0, in line with Equals treating two null states as equal.
            return this.state == null ? 0 : EqualityComparer<T>.Default.GetHashCode(this.state);
        }
    }
}
