/*
 * Checks that FileSyncManager passes the file names of synced rows to the handler registered for a
 * group and table, together with the direction and the row's state. A recording handler writes
 * each call as text, so the tests can compare the exact sequence of calls. Handlers are registered
 * before the run whose rows they should see.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Synchronization.Data;
using Xunit;

namespace Alralor.Synchronisation.Client.Tests
{
    public class FileSyncManagerTests
    {
        /// <summary>
        /// Records each call as direction, state and file name, for example "download Created
        /// front-elevation.jpg".
        /// </summary>
        class RecordingHandler : IFileSyncHandler
        {
            public readonly List<string> Calls = new List<string>();

            public void DownloadFile(SyncSession syncSession, FileState fileState, string fileName)
            {
                Calls.Add("download " + fileState + " " + fileName);
            }

            public void UploadFile(SyncSession syncSession, FileState fileState, string fileName)
            {
                Calls.Add("upload " + fileState + " " + fileName);
            }
        }

        [Fact]
        public void Files_of_synced_rows_go_to_the_handler_registered_for_their_group()
        {
            Sync.ResetServer();
            string database = Sync.NewDatabase();
            using (AlralorSyncManager manager = Sync.NewManager(database))
            {
                FileSyncManager files = new FileSyncManager(manager);
                RecordingHandler images = new RecordingHandler(), otherGroup = new RecordingHandler();
                // The group is written in lower case here and still receives the Resource rows,
                // while the registration of the same table under Annotation must receive no calls.
                files.RegisterSyncTable("resource", "Image", "FileName", images);
                files.RegisterSyncTable("Annotation", "Image", "FileName", otherGroup);

                Sync.Run(manager);
                DataSet local = Sync.Load(database);
                local.Tables["Image"].Rows.Add(Guid.NewGuid(), "Side", Sync.OrganisationId, "side.jpg");
                // A row whose file name is DBNull produces no call, so only side.jpg is uploaded.
                local.Tables["Image"].Rows.Add(Guid.NewGuid(), "No file", Sync.OrganisationId, DBNull.Value);
                Sync.Save(local, database);
                Sync.Run(manager);

                // The download from the first run comes before the upload from the second, with
                // one call each.
                Assert.Equal(new[] { "download Created front-elevation.jpg", "upload Created side.jpg" }, images.Calls);
                Assert.Empty(otherGroup.Calls);
            }
        }

        [Fact]
        public void A_row_deleted_on_the_server_hands_on_its_file_name_as_deleted()
        {
            Sync.ResetServer();
            string databaseA = Sync.NewDatabase(), databaseB = Sync.NewDatabase();
            using (AlralorSyncManager clientA = Sync.NewManager(databaseA))
            using (AlralorSyncManager clientB = Sync.NewManager(databaseB))
            {
                Sync.Run(clientA);
                Sync.Run(clientB);
                DataSet local = Sync.Load(databaseB);
                // Deleting the row in B's file makes B's next run upload the deletion, which A's
                // later run then downloads.
                local.Tables["Image"].Rows[0].Delete();
                Sync.Save(local, databaseB);
                RecordingHandler uploads = new RecordingHandler(), downloads = new RecordingHandler();
                // Each manager gets its own FileSyncManager, registered after the first runs, so
                // the seed download is not recorded.
                new FileSyncManager(clientB).RegisterSyncTable("Resource", "Image", "FileName", uploads);
                new FileSyncManager(clientA).RegisterSyncTable("Resource", "Image", "FileName", downloads);

                Sync.Run(clientB);
                Sync.Run(clientA);

                // For a deleted row the handler still receives the file name, with the Deleted
                // state, on both sides, and A's Image table ends up empty.
                Assert.Equal(new[] { "upload Deleted front-elevation.jpg" }, uploads.Calls);
                Assert.Equal(new[] { "download Deleted front-elevation.jpg" }, downloads.Calls);
                Assert.Equal(0, Sync.Load(databaseA).Tables["Image"].Rows.Count);
            }
        }
    }
}
