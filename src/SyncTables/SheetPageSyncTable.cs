/*
 * Registers the SheetPage table for two-way sync, dropping and recreating any local copy when the
 * client schema is built.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class SheetPageSyncTable : SyncTable
    {
        public SheetPageSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "SheetPage";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;             
        }
    }
}
