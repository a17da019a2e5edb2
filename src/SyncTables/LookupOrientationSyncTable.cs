/*
 * Registers the LookupOrientation table as download-only; unlike LookupAlignment, an existing
 * local table is kept rather than dropped when the schema is built.
 */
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
