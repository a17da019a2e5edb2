/*
 * Registers the LookupFieldDataType table as download-only, keeping any existing local table
 * instead of dropping it when the client schema is built.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class LookupFieldDataTypeSyncTable : SyncTable
    {
        public LookupFieldDataTypeSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "LookupFieldDataType";
            this.CreationOption = TableCreationOption.UploadExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.DownloadOnly;
            this.SyncGroup = syncGroup;             
        }
    }
}
