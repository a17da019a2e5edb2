/*
 * Event data raised as a sync begins, telling listeners whether this sync was started as a
 * background run or not.
 */
using System;

using Microsoft.Synchronization;
using Microsoft.Synchronization.Data;
using Microsoft.Synchronization.Data.SqlServerCe;

namespace Alralor.Synchronisation.Client
{
    public class SyncStartingEventArgs : EventArgs
    {
        bool _isBackgroundSync;
        public SyncStartingEventArgs(bool isBackgroundSync)
        {
            this._isBackgroundSync = isBackgroundSync;
        }
        public bool IsBackgroundSync
        {
            get { return _isBackgroundSync; }
        }
    }
}
