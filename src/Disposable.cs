/*
 * Implements the dispose pattern as a base class. Dispose runs the overridable DisposeCore once
 * for managed cleanup and suppresses finalization. The finalizer only marks the object disposed
 * and never calls DisposeCore.
 */
using System;

namespace Allevik.FrameWorkCore
{
    public class Disposable : IDisposable
    {
        private bool _isDisposed;

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        ~Disposable()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    DisposeCore();
                }
            }
            _isDisposed = true;
        }

        protected virtual void DisposeCore()
        {
        }
    }
}
