/*
 * Registers the Category table for two-way sync, dropping and recreating any local copy when the
 * client schema is built, in the caller's group.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class CategorySyncTable : SyncTable
    {
        public CategorySyncTable(SyncGroup syncGroup)
        {
            this.TableName = "Category";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;             
        }
    }
}
