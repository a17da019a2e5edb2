/*
 * Declares the LookupOrientation table as download-only in the given group, reusing an existing
 * client table or creating one.
 */
using Microsoft.Synchronization;
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class LookupOrientationSyncTable : SyncTable
    {
        public LookupOrientationSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "LookupOrientation";
            this.CreationOption = TableCreationOption.UploadExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.DownloadOnly;
            this.SyncGroup = syncGroup;
        }
    }
}
