/*
 * Registers the ProjectFieldDefinition table as bidirectional, dropping and recreating any local
 * copy when the client schema is built, in the caller's group.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class ProjectFieldDefinitionSyncTable : SyncTable
    {
        public ProjectFieldDefinitionSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "ProjectFieldDefinition";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;             
        }
    }
}
