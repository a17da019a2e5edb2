/*
 * Registers the LookupAlignment table as download-only, so local edits are never sent up; any
 * local copy is dropped and recreated when the schema is built.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class LookupAlignmentSyncTable : SyncTable
    {
        public LookupAlignmentSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "LookupAlignment";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.DownloadOnly;
            this.SyncGroup = syncGroup;             
        }
    }
}
