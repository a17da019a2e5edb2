/*
 * Declares the LookupFieldDataType table as download-only in the given group, reusing an existing
 * client table or creating it when absent.
 */
using Microsoft.Synchronization;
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
