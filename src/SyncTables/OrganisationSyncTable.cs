/*
 * Registers the Organisation table as bidirectional: local and server changes both flow, and any
 * existing local table is dropped and recreated when the client schema is built.
 */
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client.SyncTables
{
    public class OrganisationSyncTable : SyncTable
    {
        public OrganisationSyncTable(SyncGroup syncGroup)
        {
            this.TableName = "Organisation";
            this.CreationOption = TableCreationOption.DropExistingOrCreateNewTable;
            this.SyncDirection = SyncDirection.Bidirectional;
            this.SyncGroup = syncGroup;             
        }
    }
}
