/*
 * Registers the ProjectFieldDefinitionOption table as bidirectional; any local copy is dropped and
 * recreated when the client schema is built, in the supplied group.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class ProjectFieldDefinitionOptionSyncTable : SyncTable
    {
        public ProjectFieldDefinitionOptionSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "ProjectFieldDefinitionOption";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;             
        }
    }
}
