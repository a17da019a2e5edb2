/*
 * Carries a failed run's exception and background flag to SyncException handlers, with a writable
 * IsHandled flag that decides whether SyncManager rethrows.
 */
using System;

namespace Alralor.Synchronisation.Client
{
    public class SyncExceptionEventArgs : EventArgs
    {
        private Exception _exception;
        private bool _isHandled;
        private bool _isBackgroundSync;

        public SyncExceptionEventArgs(Exception exception, bool isBackgroundSync)
        {
            _exception = exception;
            _isBackgroundSync = isBackgroundSync;
        }

        public Exception Exception
        {
            get
            {
                return _exception;
            }
        }

        public bool IsBackgroundSync
        {
            get
            {
                return _isBackgroundSync;
            }
        }

        /// <summary>
        /// Any handler setting this to true stops the rethrow; SyncManager keeps treating the
        /// exception as handled even if a later handler sets it back to false.
        /// </summary>
        public bool IsHandled
        {
            set
            {
                _isHandled = value;
            }

            get
            {
                return _isHandled;
            }
        }
    }
}
