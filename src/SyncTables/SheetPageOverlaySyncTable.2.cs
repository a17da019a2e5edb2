/*
 * Declares the SheetPageOverlay table for two-way sync in the given group, reusing an existing
 * client table or creating one.
 */
using Microsoft.Synchronization;
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class SheetPageOverlaySyncTable : SyncTable
    {
        public SheetPageOverlaySyncTable(SyncGroup syncGroup)
        {
            this.TableName = "SheetPageOverlay";
            this.CreationOption = TableCreationOption.UploadExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;
        }
    }
}
