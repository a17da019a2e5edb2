/*
 * Extends completed-sync args with a DataSet of changes and a conflicts flag, copying statistics,
 * success and background flag from an existing instance.
 */
using System.Linq;
using System.Data;

namespace Alralor.Synchronisation.Client
{
    public class AlralorSyncCompletedEventArgs : SyncCompletedEventArgs
    {
        private DataSet _changes;
        private bool _conflictsDetected;

        /// <summary>
        /// Reads three properties of e, so e must not be null.
        /// </summary>
        public AlralorSyncCompletedEventArgs(SyncCompletedEventArgs e, DataSet changes, bool conflictsDetected) :
            base(e.SyncStatistics, e.Succeeded, e.IsBackgroundSync)
        {
            _changes = changes;
            _conflictsDetected = conflictsDetected;
        }
        
        /// <summary>
        /// The changes from the last sync.
        /// </summary>
        public DataSet Changes
        {
            get { return _changes; }
        }

        public bool ConflictsDetected
        {
            get
            {
                return _conflictsDetected;
            }
        }
    }
}
