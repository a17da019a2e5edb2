/*
 * Registers the Project table for two-way sync, dropping and recreating any local copy when the
 * client schema is built.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class ProjectSyncTable : SyncTable
    {
        public ProjectSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "Project";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;             
        }
    }
}
