/*
 * Declares the ProjectFieldDefinition table for two-way sync in the given group, reusing an
 * existing client table or creating it when absent.
 */
using Microsoft.Synchronization;
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class ProjectFieldDefinitionSyncTable : SyncTable
    {

        public ProjectFieldDefinitionSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "ProjectFieldDefinition";
            this.CreationOption = TableCreationOption.UploadExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;
        }
    }
}
