using System;
using System.Linq;
using Microsoft.Synchronization.Data;
using Xunit;

namespace Alralor.Synchronisation.Client.Tests
{
    public class AlralorSyncAgentTests
    {
        [Fact]
        public void Configures_the_tables_in_their_groups_and_the_session_parameters()
        {
            Guid userId = Guid.NewGuid();
            AlralorSyncAgent agent = new AlralorSyncAgent("Data Source=client.sdf", Sync.OrganisationId, userId);

            // ToArray fixes the order, so the table names are compared in the sequence the
            // constructor adds them.
            SyncTable[] tables = agent.Configuration.SyncTables.ToArray();
            Assert.Equal(new[] { "LookupFieldDataType", "LookupAlignment", "LookupOrientation", "Organisation", "Project", "Category",
                "CategoryPage", "ProjectFieldDefinition", "ProjectFieldDefinitionOption", "ProjectField", "Sheet", "SheetPage",
                "SheetPageOverlay", "ImageCategory", "Image", "ProjectImage", "SyncState" }, tables.Select(t => t.TableName));
            // Distinct keeps first appearances in order, so the groups must first appear in
            // exactly this sequence along the table list.
            Assert.Equal(new[] { "LookupData", "Annotation", "Resource", "SyncComplete" }, tables.Select(t => t.SyncGroup.GroupName).Distinct());
            // The direction follows the name alone: tables starting with Lookup download only, and
            // every other table, SyncState included, is bidirectional.
            Assert.All(tables, t => Assert.Equal(t.TableName.StartsWith("Lookup") ? SyncDirection.DownloadOnly : SyncDirection.Bidirectional, t.SyncDirection));
            // Values and names are checked separately but in the same order, so @OrganisationId
            // must come first with the organisation and @UserId second with the user.
            Assert.Equal(new object[] { Sync.OrganisationId, userId }, agent.Configuration.SyncParameters.Select(p => p.Value));
            Assert.Equal(new[] { "@OrganisationId", "@UserId" }, agent.Configuration.SyncParameters.Select(p => p.Name));
        }

        [Fact]
        public void An_empty_organisation_is_refused()
        {
            // The user id is a fresh one, so only the empty organisation can cause the
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new AlralorSyncAgent("Data Source=client.sdf", Guid.Empty, Guid.NewGuid()));
        }

        [Fact]
        public void A_first_sync_builds_the_local_tables_without_cascading()
        {
            // ResetServer reloads the server from data.xml, so rows uploaded by earlier tests do
            // not show up here.
            Sync.ResetServer();
            string database = Sync.NewDatabase();
            using (AlralorSyncManager manager = Sync.NewManager(database))
            {
                Assert.NotNull(Sync.Run(manager));
            }

            System.Data.DataSet local = Sync.Load(database);
            Assert.Equal(17, local.Tables.Count);
            Assert.Equal(13, local.Relations.Count);
            Assert.All(local.Relations.Cast<System.Data.DataRelation>(), r =>
            {
                Assert.Equal(System.Data.Rule.None, r.ChildKeyConstraint.DeleteRule);
                Assert.Equal(System.Data.Rule.None, r.ChildKeyConstraint.UpdateRule);
            });
            // Deleting the organisation does not take its project with it.
            local.EnforceConstraints = false;
            // Constraints are switched off just before, so the parent can be deleted while a child
            // row still points at it.
            local.Tables["Organisation"].Rows[0].Delete();
            Assert.Equal(1, local.Tables["Project"].Rows.Count);
            Assert.Equal(System.Data.DataRowState.Unchanged, local.Tables["Project"].Rows[0].RowState);
        }
    }
}
