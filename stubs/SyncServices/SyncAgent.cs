/*
 * Stand-in for the Sync Services for ADO.NET agent. A run creates the missing local tables from
 * the server's schema, then for each sync group, in the order its tables were added, uploads the
 * unsent local changes of its bidirectional tables and applies the server's changes since each
 * table's anchor. Written from its callers; only the members they use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Synchronization.Data;
using Microsoft.Synchronization.Data.SqlServerCe;

namespace Microsoft.Synchronization
{
    public enum SessionState
    {
        Ready,
        Synchronizing
    }

    public class SessionStateChangedEventArgs : EventArgs
    {
        internal SessionStateChangedEventArgs(SessionState sessionState)
        {
            SessionState = sessionState;
        }

        public SessionState SessionState { get; }
    }

    public class SyncAgent : IDisposable
    {
        public SqlCeClientSyncProvider LocalProvider { get; set; }
        public ServerSyncProviderProxy RemoteProvider { get; set; }
        public SyncConfiguration Configuration { get; } = new SyncConfiguration();

        public event EventHandler<SessionProgressEventArgs> SessionProgress;
        public event EventHandler<SessionStateChangedEventArgs> StateChanged;

        public SyncStatistics Synchronize()
        {
            SyncStatistics statistics = new SyncStatistics();
            StateChanged?.Invoke(this, new SessionStateChangedEventArgs(SessionState.Synchronizing));
            try
            {
                SyncSession session = new SyncSession { ClientId = LocalProvider.Open(), SyncParameters = Configuration.SyncParameters };

                SyncTable[] newTables = Configuration.SyncTables.Where(LocalProvider.NeedsSchema).ToArray();
                if (newTables.Length > 0)
                {
                    SyncSchema schema = RemoteProvider.GetSchema(newTables.Select(t => t.TableName).ToArray(), session);
                    foreach (SyncTable table in newTables)
                    {
                        LocalProvider.CreateSchema(table, schema);
                    }
                }

                SyncGroup[] groups = Configuration.SyncTables.Select(t => t.SyncGroup).Distinct().ToArray();
                for (int i = 0; i < groups.Length; i++)
                {
                    SyncTable[] tables = Configuration.SyncTables.Where(t => t.SyncGroup == groups[i]).ToArray();
                    SyncGroupMetadata metadata = LocalProvider.GetGroupMetadata(groups[i], tables);

                    // Only Bidirectional tables upload here, and every table of the group
                    // downloads whatever its direction; in Sync Services a table's SyncDirection
                    // also decides whether it uploads, downloads or is fetched whole as a
                    // snapshot.
                    SyncTable[] uploadTables = tables.Where(t => t.SyncDirection == SyncDirection.Bidirectional).ToArray();
                    if (uploadTables.Length > 0)
                    {
                        List<DataRow> selectedRows;
                        DataSet selected = LocalProvider.SelectChanges(session, metadata, uploadTables, out selectedRows);
                        SyncContext reply = RemoteProvider.ApplyChanges(metadata, selected, session);
                        LocalProvider.AcceptUploadedChanges(selectedRows, reply.DataSet, statistics);
                    }

                    SyncContext changes = RemoteProvider.GetChanges(metadata, session);
                    LocalProvider.ApplyServerChanges(session, metadata, changes, statistics);
                    SessionProgress?.Invoke(this, new SessionProgressEventArgs(groups[i].GroupName, (i + 1) * 100 / groups.Length));
                }
                return statistics;
            }
            finally
            {
                StateChanged?.Invoke(this, new SessionStateChangedEventArgs(SessionState.Ready));
            }
        }

        public void Dispose()
        {
            SessionProgress = null;
            StateChanged = null;
            RemoteProvider?.Dispose();
        }
    }
}
