/*
 * Registers the CategoryPage table as bidirectional, dropping and recreating any local copy when
 * the client schema is built, in the supplied group.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class CategoryPageSyncTable : SyncTable
    {
        public CategoryPageSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "CategoryPage";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;             
        }
    }
}
