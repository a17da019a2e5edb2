/*
 * Stand-in for the Sync Services for ADO.NET types that the client names: table and group
 * configuration, the session, metadata and context records that cross WCF, the statistics and
 * the event data. Written from its callers; only the members they use.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Runtime.Serialization;

namespace Microsoft.Synchronization.Data
{
    public enum TableCreationOption
    {
        DropExistingOrCreateNewTable,
        UploadExistingOrCreateNewTable
    }

    public enum SyncDirection
    {
        Bidirectional,
        DownloadOnly
    }

    public class SyncGroup
    {
        public SyncGroup(string groupName)
        {
            GroupName = groupName;
        }

        public string GroupName { get; }
    }

    public class SyncTable
    {
        public string TableName { get; set; }
        public TableCreationOption CreationOption { get; set; }
        public SyncDirection SyncDirection { get; set; }
        public SyncGroup SyncGroup { get; set; }
    }

    public class SyncTableCollection : Collection<SyncTable>
    {
    }

    [DataContract]
    public class SyncParameter
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public object Value { get; set; }
    }

    public class SyncParameterCollection : Collection<SyncParameter>
    {
        public void Add(string name, object value)
        {
            Add(new SyncParameter { Name = name, Value = value });
        }
    }

    public class SyncConfiguration
    {
        public SyncTableCollection SyncTables { get; } = new SyncTableCollection();
        public SyncParameterCollection SyncParameters { get; } = new SyncParameterCollection();
    }

    /// <summary>
    /// One run of an agent: the client that runs it and the parameters the agent was given.
    /// </summary>
    [DataContract]
    public class SyncSession
    {
        [DataMember] public Guid ClientId { get; set; }
        [DataMember] public SyncParameterCollection SyncParameters { get; set; }
    }

    /// <summary>
    /// A table of a group with the server anchor its rows were last received at (0: never).
    /// </summary>
    [DataContract]
    public class SyncTableMetadata
    {
        [DataMember] public string TableName { get; set; }
        [DataMember] public long LastReceivedAnchor { get; set; }
    }

    [DataContract]
    public class SyncGroupMetadata
    {
        [DataMember] public string GroupName { get; set; }
        [DataMember] public Collection<SyncTableMetadata> TablesMetadata { get; set; } = new Collection<SyncTableMetadata>();
    }

    /// <summary>
    /// The rows of a step: the server's changes with the anchor they reach, or, in reply to
    /// ApplyChanges, the uploaded rows that the server failed.
    /// </summary>
    [DataContract]
    public class SyncContext
    {
        [DataMember] public DataSet DataSet { get; set; }
        [DataMember] public long NewAnchor { get; set; }
    }

    /// <summary>
    /// The tables asked for, with their keys and the relations between them.
    /// </summary>
    [DataContract]
    public class SyncSchema
    {
        [DataMember] public DataSet SchemaDataSet { get; set; }
    }

    [DataContract]
    public class SyncServerInfo
    {
    }

    public class SyncStatistics
    {
        public int UploadChangesApplied { get; internal set; }
        public int UploadChangesFailed { get; internal set; }
        public int DownloadChangesApplied { get; internal set; }
        public int DownloadChangesFailed { get; internal set; }
    }

    public class SessionProgressEventArgs : EventArgs
    {
        internal SessionProgressEventArgs(string groupName, int percentCompleted)
        {
            GroupName = groupName;
            PercentCompleted = percentCompleted;
        }

        public string GroupName { get; }
        public int PercentCompleted { get; }
    }

    public class SyncConflict
    {
        internal SyncConflict(DataTable serverChange)
        {
            ServerChange = serverChange;
        }

        /// <summary>
        /// The server row that was not applied, in a table named after its table.
        /// </summary>
        public DataTable ServerChange { get; }
    }

    public class ChangesSelectedEventArgs : EventArgs
    {
        internal ChangesSelectedEventArgs(SyncSession session, SyncGroupMetadata groupMetadata, SyncContext context)
        {
            Session = session;
            GroupMetadata = groupMetadata;
            Context = context;
        }

        public SyncSession Session { get; }
        public SyncGroupMetadata GroupMetadata { get; }
        public SyncContext Context { get; }
    }

    public class ApplyingChangesEventArgs : EventArgs
    {
        internal ApplyingChangesEventArgs(SyncSession session, SyncGroupMetadata groupMetadata, DataSet changes)
        {
            Session = session;
            GroupMetadata = groupMetadata;
            Changes = changes;
        }

        public SyncSession Session { get; }
        public SyncGroupMetadata GroupMetadata { get; }
        public DataSet Changes { get; }
    }

    public class ChangesAppliedEventArgs : EventArgs
    {
    }

    public class ApplyChangeFailedEventArgs : EventArgs
    {
        internal ApplyChangeFailedEventArgs(SyncConflict conflict)
        {
            Conflict = conflict;
        }

        public SyncConflict Conflict { get; }
    }
}
