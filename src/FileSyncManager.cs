/*
 * Routes file names found in synced rows to registered handlers so that the files behind those
 * rows follow the data. Callers register a sync group, a table, a file-name column and a handler,
 * and the constructor hooks two events on the local compact-database provider. When local changes
 * have been selected for upload, the rows of each matching table go to UploadFile. When server
 * changes arrive, before they are applied, the rows go to DownloadFile. Registrations are shared
 * state held under a lock and matched by group name, and each row's state becomes the FileState
 * that the handler receives.
 */
using System;
using System.Collections.Generic;
using Microsoft.Synchronization.Data.SqlServerCe;
using Microsoft.Synchronization.Data;
using System.Data;

namespace Alralor.Synchronisation.Client
{
    /// <summary>
    /// Created, Modified and Deleted come from Added, Modified and Deleted rows; Unchanged, and any
    /// other row state, becomes Unknown.
    /// </summary>
    public enum FileState
    {
        Created,
        Modified,
        Deleted,
        Unknown
    }

    /// <summary>
    /// Implementations get one call per visited row whose file-name column is not DBNull, with the
    /// session the provider raised the event with and the row's mapped state.
    /// </summary>
    public interface IFileSyncHandler
    {
        void DownloadFile(SyncSession syncSession, FileState fileState, string fileName);
        void UploadFile(SyncSession syncSession, FileState fileState, string fileName);
    }

    public class FileSyncManager
    {
        #region Members

        /// <summary>
        /// Each entry ties a group and a table to the column holding a file name and the handler to
        /// call. Duplicates are kept, so registering the same table twice calls its handler twice
        /// for each row.
        /// </summary>
        List<FileSyncRegistration> _registrations = new List<FileSyncRegistration>();
        /// <summary>
        /// Held for every read and write of _registrations.
        /// </summary>
        readonly object _registrationsLock = new object();

        List<IFileSyncHandler> _handlers = new List<IFileSyncHandler>();

        #endregion

        /// <summary>
        /// Casts the agent's local provider to the compact-database provider, so any other provider
        /// type throws InvalidCastException here. The manager must be built before a sync starts to
        /// receive that sync's events.
        /// </summary>
        public FileSyncManager(SyncManager syncManager)
        {
            SqlCeClientSyncProvider clientProvider = (SqlCeClientSyncProvider)syncManager.SyncAgent.LocalProvider;
            clientProvider.ChangesSelected += new EventHandler<ChangesSelectedEventArgs>(SqlCeClientSyncProvider_ChangesSelected);
            clientProvider.ApplyingChanges += new EventHandler<ApplyingChangesEventArgs>(SqlCeClientSyncProvider_ApplyingChanges);
        }

        /// <summary>
        /// A handler shared by several tables enters the handler list once, but every call appends
        /// a new registration.
        /// </summary>
        public void RegisterSyncTable(string groupName, string tableName, string fileNameColumn, IFileSyncHandler handler)
        {
            lock (_registrationsLock)
            {
                if (!_handlers.Contains(handler))
                {
                    _handlers.Add(handler);
                }
                _registrations.Add(new FileSyncRegistration(groupName, tableName, fileNameColumn, handler));
            }
        }
       

        void SqlCeClientSyncProvider_ChangesSelected(object sender, ChangesSelectedEventArgs e)
        {
            // This is when the SYNC app has selected the changes to be sent to the
            // server. We therefore need to check and see if the client app needs to
            // delete, upload or update any local files
            ProcessLocalChanges(e.Session, e.GroupMetadata.GroupName, e.Context.DataSet);
        }

        void SqlCeClientSyncProvider_ApplyingChanges(object sender, ApplyingChangesEventArgs e)
        {
            //This is when the change data has been downloaded from the server, but not yet
            //applied to the client provider, so the client app needs to handle any
            //local files
            ProcessServerChanges(e.Session, e.GroupMetadata.GroupName, e.Changes);
        }

        /// <summary>
        /// Both directions use the same filter of Unchanged, Added, Deleted and ModifiedCurrent, so
        /// every row in the change table is visited. For a deleted row the view exposes its
        /// original values, which is how the file name of a removed row can still be read.
        /// </summary>
        void ProcessLocalChanges(SyncSession session, string groupName, DataSet changes)
        {
            // Get the set of all file sync registrations that match this change
            FileSyncRegistration[] matchingRegistrations = GetMatchingRegistrations(groupName);

            // Check each registration
            foreach (FileSyncRegistration registration in matchingRegistrations)
            {
                // Get the set of inserted, updated or deleted changes if the change
                // data includoes this syncTable
                if (changes.Tables.Contains(registration.TableName))
                {
                    // Find the set of insert, update or deletes in the sync data
                    DataView dataView = new DataView(changes.Tables[registration.TableName],
                                                                string.Empty, string.Empty,
                                                                DataViewRowState.Unchanged | DataViewRowState.Added | DataViewRowState.Deleted | DataViewRowState.ModifiedCurrent);
                    foreach (DataRowView drv in dataView)
                    {
                        FileState state = DataRowStateToFileState(drv.Row.RowState);
                        // DBNull file names are skipped and any other value is passed as its
                        // string form. For example, a locally added row with "a.jpg" yields
                        // UploadFile(session, Created, "a.jpg").
                        if (drv[registration.FilenameColumn] != DBNull.Value)
                        {
                            registration.Handler.UploadFile(session, state, drv[registration.FilenameColumn].ToString());
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Same traversal as ProcessLocalChanges, with DownloadFile as the target. A registration
        /// whose table is absent from this group's change set is skipped.
        /// </summary>
        void ProcessServerChanges(SyncSession session, string groupName, DataSet changes)
        {
            // Get the set of all file sync registrations that match this change
            FileSyncRegistration[] matchingRegistrations = GetMatchingRegistrations(groupName);

            // Check each registration
            foreach (FileSyncRegistration registration in matchingRegistrations)
            {
                // Get the set of inserted, updated or deleted changes if the change
                // data includoes this syncTable
                if (changes.Tables.Contains(registration.TableName))
                {
                    // Find the set of insert, update or deletes in the sync data
                    DataView dataView = new DataView(changes.Tables[registration.TableName],
                                                                string.Empty, string.Empty,
                                                                DataViewRowState.Unchanged | DataViewRowState.Added | DataViewRowState.Deleted | DataViewRowState.ModifiedCurrent);
                    foreach (DataRowView drv in dataView)
                    {
                        // A server row that arrives as Added gives Created, so a new row with file
                        // name "b.png" produces DownloadFile(session, Created, "b.png").
                        FileState state = DataRowStateToFileState(drv.Row.RowState);
                        if (drv[registration.FilenameColumn] != DBNull.Value)
                        {
                            registration.Handler.DownloadFile(session, state, drv[registration.FilenameColumn].ToString());
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Copies the matches into an array under the lock, so the handlers run outside it and a
        /// registration added during a sync cannot disturb the enumeration. The match ignores case:
        /// a registration for group "images" matches an event for "Images".
        /// </summary>
        FileSyncRegistration[] GetMatchingRegistrations(string groupName)
        {
            List<FileSyncRegistration> registrations = new List<FileSyncRegistration>();
            lock (_registrationsLock)
            {
                foreach (FileSyncRegistration registration in _registrations)
                {
                    // Check the grouName portion of the metadata
                    if (string.Compare(registration.GroupName, groupName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        registrations.Add(registration);
                    }
                }
            }
            return registrations.ToArray();
        }

        /// <summary>
        /// Only Added, Deleted and Modified have a counterpart. Unchanged and Detached fall through
        /// to Unknown, which handlers still receive.
        /// </summary>
        static FileState DataRowStateToFileState(DataRowState state)
        {
            FileState fileState = FileState.Unknown;
            switch (state)
            {
                case DataRowState.Added:
                    fileState = FileState.Created;
                    break;

                case DataRowState.Deleted:
                    fileState = FileState.Deleted;
                    break;

                case DataRowState.Modified:
                    fileState = FileState.Modified;
                    break;
            }
            return fileState;
        }
    }
}
