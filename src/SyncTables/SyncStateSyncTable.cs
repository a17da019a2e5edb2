/*
 * Registers the SyncState table as bidirectional, keeping any existing local table instead of
 * dropping it when the schema is built.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class SyncStateSyncTable : SyncTable
    {
        public SyncStateSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "SyncState";
            this.CreationOption = TableCreationOption.UploadExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;             
        }
    }
}
