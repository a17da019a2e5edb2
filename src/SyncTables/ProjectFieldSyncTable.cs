/*
 * Registers the ProjectField table for two-way sync, dropping and recreating any local copy when
 * the client schema is built.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class ProjectFieldSyncTable : SyncTable
    {
        public ProjectFieldSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "ProjectField";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;             
        }
    }
}
