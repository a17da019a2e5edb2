/*
 * Carries the outcome of one run to SyncCompleted handlers: the session statistics, a success flag
 * and whether the timer started the run. All three values are fixed at construction and exposed
 * read-only, so handlers on different threads see the same data.
 */
using System;
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client
{
    /// <summary>
    /// Provides data for the <see cref="SyncManager.SyncCompleted"/> event.
    /// </summary>
    public class SyncCompletedEventArgs : EventArgs
    {
        // Holds the statistics of the synchronization session.
        private SyncStatistics _syncStatistics;
        // Indicates if the synchronization session completed successfully.
        private bool _succeeded;
        // Indicates if the SyncAgent was executed in the background.
        private bool _isBackgroundSync;

        /// <summary>
        /// Initializes a new instance of the SyncCompletedEventArgs class.
        /// </summary>
        /// <param name="statistics">A statistical summary of the synchronization session.</param>
        /// <param name="succeeded">A value indicating if the synchronization session is successfully completed.</param>
        /// <param name="isBackgroundSync">Indicates if the synchronization is a background sync</param>
        public SyncCompletedEventArgs(SyncStatistics statistics, bool succeeded, bool isBackgroundSync)
        {
            // Stored as given with no null check; SyncManager passes the agent's statistics, true
            // and the run's background flag.
            _syncStatistics = statistics;
            _succeeded = succeeded;
            _isBackgroundSync = isBackgroundSync;
        }

        /// <summary>
        /// Gets a value indicating if the synchronization was completed successfully.
        /// </summary>
        public bool Succeeded
        {
            get { return _succeeded; }
        }

        /// <summary>
        /// Gets a value indicating if the synchronization was a background sync.
        /// </summary>
        public bool IsBackgroundSync
        {
            get { return _isBackgroundSync; }
        }

        /// <summary>
        /// Gets the statistics of the completed synchronization session.
        /// </summary>
        public SyncStatistics SyncStatistics
        {
            get { return _syncStatistics; }
        }
    }
}
