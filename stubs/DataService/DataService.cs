/*
 * Stand-in for the web data service's sync contract and database. Each of the seventeen tables
 * has a Guid key Id and a Name; the organisation's own tables also an OrganisationId related to
 * Organisation, and Image a FileName. Every row also carries the server version it was last
 * changed at, the version it was inserted at, the client that changed it and a deleted flag, so
 * that changes since a client's anchor can be told apart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using Microsoft.Synchronization.Data;

namespace Alralor.DataService
{
    /// <summary>
    /// Each WCF session gets its own DataService, which counts failed uploads and hands every call
    /// to the one static ServerDatabase, which must be set before the first call. ServerDatabase
    /// keeps the seventeen tables in one DataSet with one version counter. For each row it applies,
    /// the counter rises by one and is stamped on that row with the client's id. GetChanges, under
    /// a lock on that DataSet, returns rows changed after each table's anchor by another client,
    /// within the session's organisation where the table has that column. They come as Added,
    /// Modified or Deleted rows, with the counter as the new anchor.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1", SessionMode = SessionMode.Required)]
    public interface IAlralorSyncContract
    {
        [OperationContract]
        void SyncStarting();

        [OperationContract(IsTerminating = true)]
        bool SyncComplete();

        [OperationContract]
        SyncContext ApplyChanges(SyncGroupMetadata groupMetadata, DataSet dataSet, SyncSession syncSession);

        [OperationContract]
        SyncContext GetChanges(SyncGroupMetadata groupMetadata, SyncSession syncSession);

        [OperationContract]
        SyncSchema GetSchema(string[] tableNames, SyncSession syncSession);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class DataService : IAlralorSyncContract
    {
        public static ServerDatabase Database { get; set; }

        private int _failedUploads;

        public void SyncStarting()
        {
            _failedUploads = 0;
        }

        /// <summary>
        /// True when any of the session's uploads failed.
        /// </summary>
        public bool SyncComplete()
        {
            return _failedUploads > 0;
        }

        public SyncContext ApplyChanges(SyncGroupMetadata groupMetadata, DataSet dataSet, SyncSession syncSession)
        {
            SyncContext reply = Database.ApplyChanges(groupMetadata, dataSet, syncSession);
            _failedUploads += reply.DataSet.Tables.Cast<DataTable>().Sum(t => t.Rows.Count);
            return reply;
        }

        public SyncContext GetChanges(SyncGroupMetadata groupMetadata, SyncSession syncSession)
        {
            return Database.GetChanges(groupMetadata, syncSession);
        }

        public SyncSchema GetSchema(string[] tableNames, SyncSession syncSession)
        {
            return Database.GetSchema(tableNames);
        }
    }

    public class ServerDatabase
    {
        private static readonly string[] LookupTables = { "LookupFieldDataType", "LookupAlignment", "LookupOrientation" };
        private static readonly string[] OrganisationTables = { "Project", "Category", "CategoryPage", "ProjectFieldDefinition",
            "ProjectFieldDefinitionOption", "ProjectField", "Sheet", "SheetPage", "SheetPageOverlay", "ImageCategory", "Image",
            "ProjectImage", "SyncState" };
        private const string VersionColumn = "SyncVersion";
        private const string CreatedColumn = "SyncCreatedVersion";
        private const string ClientColumn = "SyncClientId";
        private const string DeletedColumn = "SyncDeleted";

        private readonly DataSet _data = new DataSet("DataService");
        private long _version = 1;

        public ServerDatabase(string dataFile)
        {
            foreach (string name in LookupTables.Concat(new[] { "Organisation" }).Concat(OrganisationTables))
            {
                DataTable table = _data.Tables.Add(name);
                table.PrimaryKey = new[] { table.Columns.Add("Id", typeof(Guid)) };
                table.Columns.Add("Name", typeof(string));
                if (OrganisationTables.Contains(name))
                {
                    _data.Relations.Add("FK_" + name + "_Organisation", _data.Tables["Organisation"].Columns["Id"], table.Columns.Add("OrganisationId", typeof(Guid)));
                }
                if (name == "Image")
                {
                    table.Columns.Add("FileName", typeof(string));
                }
                table.Columns.Add(VersionColumn, typeof(long));
                table.Columns.Add(CreatedColumn, typeof(long));
                table.Columns.Add(ClientColumn, typeof(Guid));
                table.Columns.Add(DeletedColumn, typeof(bool));
            }
            _data.ReadXml(dataFile, XmlReadMode.IgnoreSchema);
            foreach (DataRow row in _data.Tables.Cast<DataTable>().SelectMany(t => t.Rows.Cast<DataRow>()))
            {
                row[VersionColumn] = row[CreatedColumn] = _version;
                row[DeletedColumn] = false;
            }
        }

        public SyncSchema GetSchema(string[] tableNames)
        {
            DataSet schema = new DataSet();
            foreach (string name in tableNames)
            {
                schema.Tables.Add(PublicClone(_data.Tables[name]));
            }
            foreach (DataRelation relation in _data.Relations)
            {
                if (tableNames.Contains(relation.ParentTable.TableName) && tableNames.Contains(relation.ChildTable.TableName))
                {
                    schema.Relations.Add(relation.RelationName,
                        schema.Tables[relation.ParentTable.TableName].Columns["Id"],
                        schema.Tables[relation.ChildTable.TableName].Columns["OrganisationId"]);
                }
            }
            return new SyncSchema { SchemaDataSet = schema };
        }

        /// <summary>
        /// The rows of the organisation's tables changed since each table's anchor by another
        /// client: inserts as Added, updates as Modified, deletes as Deleted with their last values.
        /// </summary>
        public SyncContext GetChanges(SyncGroupMetadata groupMetadata, SyncSession session)
        {
            object organisationId = session.SyncParameters.First(p => p.Name == "@OrganisationId").Value;
            lock (_data)
            {
                DataSet changes = new DataSet();
                foreach (SyncTableMetadata metadata in groupMetadata.TablesMetadata)
                {
                    DataTable table = _data.Tables[metadata.TableName];
                    DataTable changed = PublicClone(table);
                    changes.Tables.Add(changed);
                    string organisationColumn = table.TableName == "Organisation" ? "Id" : table.Columns.Contains("OrganisationId") ? "OrganisationId" : null;
                    foreach (DataRow row in table.Rows)
                    {
                        bool created = (long)row[CreatedColumn] > metadata.LastReceivedAnchor;
                        bool deleted = (bool)row[DeletedColumn];
                        if ((long)row[VersionColumn] <= metadata.LastReceivedAnchor || session.ClientId.Equals(row[ClientColumn])
                            || (organisationColumn != null && !organisationId.Equals(row[organisationColumn])) || (created && deleted))
                        {
                            continue;
                        }
                        DataRow change = changed.Rows.Add(changed.Columns.Cast<DataColumn>().Select(c => row[c.ColumnName]).ToArray());
                        if (!created)
                        {
                            change.AcceptChanges();
                            if (deleted)
                            {
                                change.Delete();
                            }
                            else
                            {
                                change.SetModified();
                            }
                        }
                    }
                }
                return new SyncContext { DataSet = changes, NewAnchor = _version };
            }
        }

        /// <summary>
        /// Applies the client's rows, inserts and updates in table order and deletes in reverse.
        /// An insert whose key exists, or an update or delete of a row that another client changed
        /// after this client's anchor, fails; the reply holds the failed rows.
        /// </summary>
        public SyncContext ApplyChanges(SyncGroupMetadata groupMetadata, DataSet dataSet, SyncSession session)
        {
            lock (_data)
            {
                DataSet failed = new DataSet();
                List<DataTable> tables = groupMetadata.TablesMetadata.Select(t => dataSet.Tables[t.TableName]).Where(t => t != null).ToList();
                IEnumerable<DataRow> upserts = tables.SelectMany(t => t.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted));
                IEnumerable<DataRow> deletes = Enumerable.Reverse(tables).SelectMany(t => t.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Deleted));
                foreach (DataRow row in upserts.Concat(deletes).ToList())
                {
                    DataTable table = _data.Tables[row.Table.TableName];
                    long anchor = groupMetadata.TablesMetadata.First(t => t.TableName == table.TableName).LastReceivedAnchor;
                    DataRow serverRow = table.Rows.Find(row["Id", row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current]);
                    bool clash = row.RowState == DataRowState.Added
                        ? serverRow != null && !(bool)serverRow[DeletedColumn]
                        : serverRow == null || ((long)serverRow[VersionColumn] > anchor && !session.ClientId.Equals(serverRow[ClientColumn]));
                    if (clash)
                    {
                        if (!failed.Tables.Contains(table.TableName))
                        {
                            failed.Tables.Add(row.Table.Clone());
                        }
                        failed.Tables[table.TableName].ImportRow(row);
                        continue;
                    }

                    _version++;
                    if (serverRow == null)
                    {
                        serverRow = table.Rows.Add(row["Id"]);
                    }
                    if (row.RowState == DataRowState.Added)
                    {
                        serverRow[CreatedColumn] = _version;
                    }
                    if (row.RowState != DataRowState.Deleted)
                    {
                        foreach (DataColumn column in row.Table.Columns)
                        {
                            serverRow[column.ColumnName] = row[column];
                        }
                    }
                    serverRow[DeletedColumn] = row.RowState == DataRowState.Deleted;
                    serverRow[VersionColumn] = _version;
                    serverRow[ClientColumn] = session.ClientId;
                }
                return new SyncContext { DataSet = failed };
            }
        }

        private static DataTable PublicClone(DataTable table)
        {
            DataTable clone = table.Clone();
            foreach (string column in new[] { VersionColumn, CreatedColumn, ClientColumn, DeletedColumn })
            {
                clone.Columns.Remove(column);
            }
            return clone;
        }
    }
}
