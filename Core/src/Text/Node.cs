/*
 * The base of the text tree: a reactive object whose disposal runs once, with later calls
 * returning early. Subclasses release their resources by overriding DoDispose.
 */
using System;
using ReactiveUI;

namespace Core.Text
{
    public abstract class Node : ReactiveObject, IDisposable
    {
        ~Node()
        {
            // Both the finalizer and Dispose() pass true; Tree.Parse passes false when it discards
            // old children.
            Dispose(true);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        internal void Dispose(bool finalize)
        {
            if (_disposed)
            {
                return;
            }
            // The flag is set before DoDispose runs, so a re-entrant call during disposal returns
            // at once.
            _disposed = true;
            DoDispose(finalize);
        }

        protected virtual void DoDispose(bool finalize)
        {
            
        }

        bool _disposed;
    }
}
