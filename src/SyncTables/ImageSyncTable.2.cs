/*
 * Declares the Image table for two-way sync in the given group, reusing an existing client table
 * or creating one.
 */
using Microsoft.Synchronization;
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class ImageSyncTable : SyncTable
    {

        public ImageSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "Image";
            this.CreationOption = TableCreationOption.UploadExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;
        }
    }
}
