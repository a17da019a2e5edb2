/*
 * Registers the Image table for two-way sync, dropping and recreating any local copy when the
 * client schema is built.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class ImageSyncTable : SyncTable
    {
        public ImageSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "Image";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;             
        }
    }
}
