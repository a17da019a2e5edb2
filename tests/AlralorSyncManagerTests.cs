using System;
using System.Data;
using Xunit;

namespace Alralor.Synchronisation.Client.Tests
{
    public class AlralorSyncManagerTests
    {
        /// <summary>
        /// The key of the project row the server starts with; the clash test edits this row in both
        /// clients.
        /// </summary>
        static readonly Guid ProjectId = new Guid("3f2b8a10-5c47-4e7b-8d2a-9b6c1e4f7a11");

        [Fact]
        public void Each_run_hands_on_the_server_changes_it_applied()
        {
            Sync.ResetServer();
            using (AlralorSyncManager manager = Sync.NewManager(Sync.NewDatabase()))
            {
                AlralorSyncCompletedEventArgs first = Sync.Run(manager);
                // The second run finds nothing new on the server, so it applies no downloads, yet
                // its Changes still holds a Project table, just an empty one.
                AlralorSyncCompletedEventArgs second = Sync.Run(manager);

                // Changes holds the rows the server sent in that run, here the seeded project and
                // image.
                Assert.Equal("Site Survey", first.Changes.Tables["Project"].Rows[0]["Name"]);
                Assert.Equal("front-elevation.jpg", first.Changes.Tables["Image"].Rows[0]["FileName"]);
                Assert.False(first.ConflictsDetected);
                Assert.NotNull(second);
                Assert.Equal(0, second.SyncStatistics.DownloadChangesApplied);
                Assert.Equal(0, second.Changes.Tables["Project"].Rows.Count);
            }
        }

        [Fact]
        public void Two_clients_exchange_rows_through_the_service()
        {
            Sync.ResetServer();
            string databaseA = Sync.NewDatabase(), databaseB = Sync.NewDatabase();
            using (AlralorSyncManager clientA = Sync.NewManager(databaseA))
            using (AlralorSyncManager clientB = Sync.NewManager(databaseB))
            {
                // Client A syncs first so that its file holds the Project table the new row is
                // added to.
                Sync.Run(clientA);
                DataSet local = Sync.Load(databaseA);
                Guid projectId = Guid.NewGuid();
                // Column order is id, name, organisation.
                local.Tables["Project"].Rows.Add(projectId, "Bridge", Sync.OrganisationId);
                Sync.Save(local, databaseA);

                // The added row counts as one applied upload; client B then downloads it in its
                // own run.
                Assert.Equal(1, Sync.Run(clientA).SyncStatistics.UploadChangesApplied);
                AlralorSyncCompletedEventArgs received = Sync.Run(clientB);

                Assert.Equal("Bridge", received.Changes.Tables["Project"].Rows.Find(projectId)["Name"]);
                Assert.NotNull(Sync.Load(databaseB).Tables["Project"].Rows.Find(projectId));
                // After the upload, the row in A's file is accepted and reads Unchanged rather
                // than Added.
                Assert.Equal(DataRowState.Unchanged, Sync.Load(databaseA).Tables["Project"].Rows.Find(projectId).RowState);
            }
        }

        [Fact]
        public void A_clash_on_a_shared_row_is_reported_as_a_conflict()
        {
            Sync.ResetServer();
            string databaseA = Sync.NewDatabase(), databaseB = Sync.NewDatabase();
            using (AlralorSyncManager clientA = Sync.NewManager(databaseA))
            using (AlralorSyncManager clientB = Sync.NewManager(databaseB))
            {
                Sync.Run(clientA);
                Sync.Run(clientB);
                // Both clients already hold the seeded project and now rename it differently in
                // their own files.
                foreach (string database in new[] { databaseA, databaseB })
                {
                    DataSet local = Sync.Load(database);
                    local.Tables["Project"].Rows.Find(ProjectId)["Name"] = "Renamed in " + database;
                    Sync.Save(local, database);
                }

                // B reaches the server first, so its rename goes through without a conflict; A
                // then uploads a rename of a row the server has already changed.
                Assert.False(Sync.Run(clientB).ConflictsDetected);
                AlralorSyncCompletedEventArgs clashed = Sync.Run(clientA);

                Assert.True(clashed.ConflictsDetected);
                // A's upload fails once and the server's version fails once to apply locally, so
                // A's own row stays Modified.
                Assert.Equal(1, clashed.SyncStatistics.UploadChangesFailed);
                Assert.Equal(1, clashed.SyncStatistics.DownloadChangesFailed);
                Assert.Equal(DataRowState.Modified, Sync.Load(databaseA).Tables["Project"].Rows.Find(ProjectId).RowState);
            }
        }

        [Fact]
        public void A_clash_on_a_lookup_table_alone_is_no_conflict()
        {
            Sync.ResetServer();
            // The application's database already holds the lookup row that the server will send.
            string database = Sync.NewDatabase();
            // The file is written before any sync and holds only a lookup row under the key the
            // server will send.
            DataSet local = new DataSet();
            DataTable lookup = local.Tables.Add("LookupFieldDataType");
            lookup.PrimaryKey = new[] { lookup.Columns.Add("Id", typeof(Guid)) };
            lookup.Columns.Add("Name", typeof(string));
            lookup.Rows.Add(new Guid("6a1f0c52-0d5e-4c1e-9a51-1d2f5c8e0a01"), "Text");
            Sync.Save(local, database);

            using (AlralorSyncManager manager = Sync.NewManager(database))
            {
                AlralorSyncCompletedEventArgs completed = Sync.Run(manager);

                // The download of that row fails, but a failure in a lookup table alone is not
                // reported as a conflict.
                Assert.Equal(1, completed.SyncStatistics.DownloadChangesFailed);
                Assert.False(completed.ConflictsDetected);
            }
        }
    }
}
