/*
 * Keeps an array of handlers that can be read without locking while other threads add or remove
 * entries. Every change builds a new array and publishes it with a compare-and-swap, and retries
 * if another thread changed the field in the meantime, so an array returned by Get is not changed
 * by this class afterwards. An empty collection is stored as null rather than as a zero-length
 * array.
 */
namespace Assets.Model.Base.Common.Events
{
    using System;
    using System.Threading;

    public class EventHandlerCollection<THandler>
    {
        /// <summary>
        /// Typed as object so Interlocked.CompareExchange can swap it; it holds either null or a
        /// THandler array.
        /// </summary>
        private object _handlers;

        public THandler[] Get()
        {
            // Returns null when there are no handlers, so callers must check for null before
            // iterating.
            return (THandler[])_handlers;
        }

        public void Add(THandler handler)
        {
            while (true)
            {
                var oldHandlers = Get();

                THandler[] newHandlers;
                if (oldHandlers == null)
                {
                    newHandlers = new[] { handler };
                }
                else // copy
                {
                    var length = oldHandlers.Length;
                    newHandlers = new THandler[length + 1];
                    Array.Copy(oldHandlers, newHandlers, length);
                    newHandlers[length] = handler;
                }

                // Reference comparison: if another thread swapped the array since it was read, the
                // loop rebuilds from the newer one.
                if (Interlocked.CompareExchange(ref _handlers, newHandlers, oldHandlers) == oldHandlers)
                    break;
            }
        }

        /// <summary>
        /// Only the first handler matching the predicate is removed; a second matching entry needs
        /// another call. No match, or an empty collection, leaves everything unchanged.
        /// </summary>
        public void Remove(Func<THandler, bool> predicate)
        {
            while (true)
            {
                var oldHandlers = Get();
                if (oldHandlers == null)
                    break;

                var length = oldHandlers.Length;
                var indexToRemove = -1;
                for (var i = 0; i < length; i++)
                    if (predicate(oldHandlers[i]))
                    {
                        indexToRemove = i;
                        break;
                    }

                if (indexToRemove == -1)
                    break;

                THandler[] newHandlers;
                if (length == 1)
                {
                    // Removing the only handler resets the field to null, so Get reports the
                    // collection as empty.
                    newHandlers = null;
                }
                else // copy and remove
                {
                    var newLength = length - 1;
                    newHandlers = new THandler[newLength];
                    // Example: with length 4, removing index 1 copies element 0, then copies
                    // elements 2 and 3 into slots 1 and 2.
                    if (indexToRemove > 0)
                        Array.Copy(oldHandlers, newHandlers, indexToRemove);
                    if (indexToRemove < newLength)
                        Array.Copy(oldHandlers, indexToRemove + 1, newHandlers, indexToRemove, newLength - indexToRemove);
                }

                if (Interlocked.CompareExchange(ref _handlers, newHandlers, oldHandlers) == oldHandlers)
                    break;
            }
        }
    }
}
