/*
 * Local SQL Server Compact provider that creates client tables from the server-supplied schema.
 * Before creation, it turns off cascading deletes and updates on every foreign-key relation.
 */
using System.Diagnostics;
using Microsoft.Synchronization.Data;
using Microsoft.Synchronization.Data.SqlServerCe;

namespace Alralor.Synchronisation.Client
{
    public class AlralorClientSyncProvider : SqlCeClientSyncProvider
    {
        public AlralorClientSyncProvider(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        private readonly TraceSource _traceSource = new TraceSource("Alralor.Synchronisation.Client");
        
        public override void CreateSchema(SyncTable syncTable, SyncSchema syncSchema)
        {
            //
            // Make sure there's no cascading on the local DB to keep things synchronized for deletes...
            //
            for (int i = 0; i < syncSchema.SchemaDataSet.Relations.Count; i++)
            {
                // The schema data set covers the table being created; the loop visits every
                // relation in it and skips those without a child key constraint.
                System.Data.DataRelation relation = syncSchema.SchemaDataSet.Relations[i];

                if (relation.ChildKeyConstraint != null)
                {
                    // With Rule.None, deleting or rekeying a parent row locally no longer touches
                    // its child rows.
                    relation.ChildKeyConstraint.DeleteRule = System.Data.Rule.None;
                    relation.ChildKeyConstraint.UpdateRule = System.Data.Rule.None;
                }
            }
            base.CreateSchema(syncTable, syncSchema);
        }
    }
}
