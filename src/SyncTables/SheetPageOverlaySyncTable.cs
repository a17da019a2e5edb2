/*
 * Registers the SheetPageOverlay table for two-way sync, dropping and recreating any local copy
 * when the client schema is built, in the supplied group.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class SheetPageOverlaySyncTable : SyncTable
    {
        public SheetPageOverlaySyncTable(SyncGroup syncGroup)
        {
            this.TableName = "SheetPageOverlay";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;
        }
    }
}
