/*
 * Stand-in for the SQL Server Compact client provider. The local database is the file that the
 * connection string's Data Source names: a DataSet saved with its schema and a DiffGram, so each
 * row keeps its unsent local change as its row state, each table its last received anchor and the
 * set its client id. The application edits it with System.Data's own API (ReadXml, then
 * WriteXmlSchema and WriteXml with XmlWriteMode.DiffGram under one root element).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;

namespace Microsoft.Synchronization.Data.SqlServerCe
{
    public class SqlCeClientSyncProvider
    {
        private const string ClientIdProperty = "ClientId";
        private const string AnchorProperty = "LastReceivedAnchor";

        private DataSet _database;

        public string ConnectionString { get; set; }

        public event EventHandler<ChangesSelectedEventArgs> ChangesSelected;
        public event EventHandler<ApplyingChangesEventArgs> ApplyingChanges;
        public event EventHandler<ChangesAppliedEventArgs> ChangesApplied;
        public event EventHandler<ApplyChangeFailedEventArgs> ApplyChangeFailed;

        private string DataSource
        {
            get { return (string)new DbConnectionStringBuilder { ConnectionString = ConnectionString }["Data Source"]; }
        }

        /// <summary>
        /// Builds the table from the schema, replacing a local table of that name, with the
        /// relations between it and the tables already here and their rules as the schema holds
        /// them.
        /// </summary>
        public virtual void CreateSchema(SyncTable syncTable, SyncSchema syncSchema)
        {
            DataTable existing = _database.Tables[syncTable.TableName];
            if (existing != null)
            {
                foreach (DataRelation relation in _database.Relations.Cast<DataRelation>().Where(r => r.ParentTable == existing || r.ChildTable == existing).ToList())
                {
                    ForeignKeyConstraint constraint = relation.ChildKeyConstraint;
                    _database.Relations.Remove(relation);
                    constraint?.Table.Constraints.Remove(constraint);
                }
                _database.Tables.Remove(existing);
            }

            DataTable table = syncSchema.SchemaDataSet.Tables[syncTable.TableName].Clone();
            _database.Tables.Add(table);
            foreach (DataRelation relation in syncSchema.SchemaDataSet.Relations)
            {
                DataTable parent = _database.Tables[relation.ParentTable.TableName];
                DataTable child = _database.Tables[relation.ChildTable.TableName];
                if (parent != null && child != null && (parent == table || child == table))
                {
                    DataRelation local = _database.Relations.Add(relation.RelationName,
                        relation.ParentColumns.Select(c => parent.Columns[c.ColumnName]).ToArray(),
                        relation.ChildColumns.Select(c => child.Columns[c.ColumnName]).ToArray(),
                        relation.ChildKeyConstraint != null);
                    if (relation.ChildKeyConstraint != null)
                    {
                        local.ChildKeyConstraint.DeleteRule = relation.ChildKeyConstraint.DeleteRule;
                        local.ChildKeyConstraint.UpdateRule = relation.ChildKeyConstraint.UpdateRule;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the local database and returns its client id, giving a new database one.
        /// </summary>
        internal Guid Open()
        {
            _database = new DataSet("LocalDatabase");
            if (File.Exists(DataSource))
            {
                _database.ReadXml(DataSource);
            }
            if (_database.ExtendedProperties[ClientIdProperty] == null)
            {
                _database.ExtendedProperties[ClientIdProperty] = Guid.NewGuid().ToString();
            }
            return new Guid((string)_database.ExtendedProperties[ClientIdProperty]);
        }

        /// <summary>
        /// A missing table is created; on its first sync, one marked DropExistingOrCreateNewTable
        /// is created anew.
        /// </summary>
        internal bool NeedsSchema(SyncTable syncTable)
        {
            DataTable table = _database.Tables[syncTable.TableName];
            return table == null || (syncTable.CreationOption == TableCreationOption.DropExistingOrCreateNewTable && Anchor(table) == 0);
        }

        internal SyncGroupMetadata GetGroupMetadata(SyncGroup syncGroup, IEnumerable<SyncTable> syncTables)
        {
            SyncGroupMetadata metadata = new SyncGroupMetadata { GroupName = syncGroup.GroupName };
            foreach (SyncTable syncTable in syncTables)
            {
                metadata.TablesMetadata.Add(new SyncTableMetadata { TableName = syncTable.TableName, LastReceivedAnchor = Anchor(_database.Tables[syncTable.TableName]) });
            }
            return metadata;
        }

        /// <summary>
        /// Copies the unsent local rows of the tables, with their row states, and raises
        /// ChangesSelected; the local rows themselves come back in selectedRows.
        /// </summary>
        internal DataSet SelectChanges(SyncSession session, SyncGroupMetadata metadata, IEnumerable<SyncTable> syncTables, out List<DataRow> selectedRows)
        {
            DataSet changes = new DataSet();
            selectedRows = new List<DataRow>();
            foreach (SyncTable syncTable in syncTables)
            {
                DataTable table = _database.Tables[syncTable.TableName];
                DataTable selected = table.Clone();
                foreach (DataRow row in table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Unchanged))
                {
                    selected.ImportRow(row);
                    selectedRows.Add(row);
                }
                changes.Tables.Add(selected);
            }
            ChangesSelected?.Invoke(this, new ChangesSelectedEventArgs(session, metadata, new SyncContext { DataSet = changes }));
            return changes;
        }

        /// <summary>
        /// Marks the uploaded rows as sent, except those the server failed, which stay unsent.
        /// </summary>
        internal void AcceptUploadedChanges(List<DataRow> selectedRows, DataSet failed, SyncStatistics statistics)
        {
            foreach (DataRow row in selectedRows)
            {
                DataTable failedTable = failed.Tables[row.Table.TableName];
                if (failedTable != null && FindRow(failedTable, KeyOf(row)) != null)
                {
                    statistics.UploadChangesFailed++;
                }
                else
                {
                    row.AcceptChanges();
                    statistics.UploadChangesApplied++;
                }
            }
            Save();
        }

        /// <summary>
        /// Applies inserts and updates in table order and deletes in reverse table order. A server
        /// row that clashes with a local row is left unapplied and raises ApplyChangeFailed.
        /// </summary>
        internal void ApplyServerChanges(SyncSession session, SyncGroupMetadata metadata, SyncContext context, SyncStatistics statistics)
        {
            ApplyingChanges?.Invoke(this, new ApplyingChangesEventArgs(session, metadata, context.DataSet));

            List<DataTable> tables = metadata.TablesMetadata.Select(t => context.DataSet.Tables[t.TableName]).Where(t => t != null).ToList();
            IEnumerable<DataRow> upserts = tables.SelectMany(t => t.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted));
            IEnumerable<DataRow> deletes = Enumerable.Reverse(tables).SelectMany(t => t.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Deleted));
            foreach (DataRow serverRow in upserts.Concat(deletes).ToList())
            {
                DataTable table = _database.Tables[serverRow.Table.TableName];
                DataRow localRow = FindRow(table, KeyOf(serverRow));
                bool clash = serverRow.RowState == DataRowState.Added ? localRow != null : localRow != null && localRow.RowState != DataRowState.Unchanged;
                if (clash)
                {
                    DataTable serverChange = serverRow.Table.Clone();
                    serverChange.ImportRow(serverRow);
                    statistics.DownloadChangesFailed++;
                    ApplyChangeFailed?.Invoke(this, new ApplyChangeFailedEventArgs(new SyncConflict(serverChange)));
                    continue;
                }

                if (serverRow.RowState == DataRowState.Deleted)
                {
                    localRow?.Delete();
                }
                else
                {
                    bool isNew = localRow == null;
                    localRow = isNew ? table.NewRow() : localRow;
                    foreach (DataColumn column in table.Columns)
                    {
                        localRow[column.ColumnName] = serverRow[column.ColumnName];
                    }
                    if (isNew)
                    {
                        table.Rows.Add(localRow);
                    }
                }
                localRow?.AcceptChanges();
                statistics.DownloadChangesApplied++;
            }

            ChangesApplied?.Invoke(this, new ChangesAppliedEventArgs());
            foreach (SyncTableMetadata tableMetadata in metadata.TablesMetadata)
            {
                _database.Tables[tableMetadata.TableName].ExtendedProperties[AnchorProperty] = context.NewAnchor.ToString();
            }
            Save();
        }

        private void Save()
        {
            using (XmlWriter writer = XmlWriter.Create(DataSource))
            {
                writer.WriteStartElement(_database.DataSetName);
                _database.WriteXmlSchema(writer);
                _database.WriteXml(writer, XmlWriteMode.DiffGram);
                writer.WriteEndElement();
            }
        }

        private static long Anchor(DataTable table)
        {
            return Convert.ToInt64(table.ExtendedProperties[AnchorProperty] ?? 0);
        }

        private static object[] KeyOf(DataRow row)
        {
            DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
            return row.Table.PrimaryKey.Select(c => row[c, version]).ToArray();
        }

        /// <summary>
        /// Finds the row with the key, a row deleted but not yet sent included.
        /// </summary>
        private static DataRow FindRow(DataTable table, object[] key)
        {
            return table.Rows.Cast<DataRow>().FirstOrDefault(r => KeyOf(r).SequenceEqual(key));
        }
    }
}
