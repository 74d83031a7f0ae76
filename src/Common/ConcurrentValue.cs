using UnityEngine;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// A value with two stored variables that work as passthrough for multithreading.
    ///
    /// The value assigned to "in" can only be accessed from the main thread. "Out" can be
    /// accessed from any thread, and will return the value that was last accessed through
    /// "in", regardless of which thread it is accessed from.
    /// </summary>
    /// <typeparam name="T">The type to "thread-protect"</typeparam>
    public class ConcurrentValue< T >
    {
        /// <summary>
        /// _in is read without the lock and is meant for the main thread only. _out is guarded by
        /// lock(this).
        /// </summary>
        private T _in;
        private T _out;

        public ConcurrentValue()
        { }

        public ConcurrentValue( T v )
        {
            _out = _in = v;
        }

        /// <summary>
        /// Each conversion creates a new instance. Assigning a T to a ConcurrentValue field
        /// replaces the object instead of setting In.
        /// </summary>
        static public implicit operator ConcurrentValue< T >( T v )
        {
            return new ConcurrentValue< T >( v );
        }

        /// <summary>
        /// Set or get the value from the main thread
        /// </summary>
        public T In
        {
            get { return _in; }

            set
            {
                // Only _out is written under the lock, so Out readers see the new value once this
                // locked write has completed.
                _in = value;
                lock ( this )
                {
                    _out = value;
                }
            }
        }

        /// <summary>
        /// Get the value from any thread
        /// </summary>
        public T Out
        {
            get { lock ( this ) return _out; }
        }
    }
}
