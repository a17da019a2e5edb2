/*
 * Declares the SyncState table as download-only; the client copy is dropped and recreated rather
 * than reused.
 */
using Microsoft.Synchronization;
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class SyncStateSyncTable : SyncTable
    {
        public SyncStateSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "SyncState";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.DownloadOnly;
            this.SyncGroup = syncGroup;
        }
    }
}
