/*
 * Registers the ProjectImage table for two-way sync, dropping and recreating any local copy when
 * the client schema is built.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class ProjectImageSyncTable : SyncTable
    {
        public ProjectImageSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "ProjectImage";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;             
        }
    }
}
