/*
 * Registers the Sheet table for two-way sync, dropping and recreating any local copy when the
 * client schema is built.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class SheetSyncTable : SyncTable
    {
        public SheetSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "Sheet";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;             
        }
    }
}
