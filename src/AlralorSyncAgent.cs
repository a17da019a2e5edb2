/*
 * Configures a Sync Services agent for the desktop client. The agent has a SQL Server Compact
 * local provider, seventeen tables split into four sync groups, and organisation and user
 * parameters passed to every session. Tables in the same group are synchronized together as one
 * unit. The lookup tables are download-only, and the SyncState table sits alone in the last group.
 */
using Microsoft.Synchronization;
using Microsoft.Synchronization.Data;
using System;

namespace Alralor.Synchronisation.Client
{
    public class AlralorSyncAgent : SyncAgent
    {
        private SyncGroup _resourceSyncGroup;
        private SyncGroup _lookupDataSyncGroup;
        private SyncGroup _annotationSyncGroup;
        private SyncGroup _syncCompleteSyncGroup;

        public AlralorSyncAgent(string localConnectionString, Guid organisationId, Guid userId)
        {
            // Only the organisation is checked; an empty userId is accepted and sent as given.
            if (organisationId == Guid.Empty) throw new ArgumentException("organisationId not specified", "organisationId");

            InitializeSyncProviders(localConnectionString);
            InitializeSyncTables();

            // These named parameters are handed to the server-side sync commands each session,
            // scoping the data exchanged to this organisation and user.
            Configuration.SyncParameters.Add("@OrganisationId", organisationId);
            Configuration.SyncParameters.Add("@UserId", userId);
        }

        private void InitializeSyncProviders(string connectionString)
        {
            LocalProvider = new AlralorClientSyncProvider(connectionString);
        }

        private void InitializeSyncTables()
        {
            _lookupDataSyncGroup = new SyncGroup("LookupData");
            _resourceSyncGroup = new SyncGroup("Resource");
            _annotationSyncGroup = new SyncGroup("Annotation");
            _syncCompleteSyncGroup = new SyncGroup("SyncComplete");

            // The tables are processed in the order they are added, so moving a line changes when
            // that table's rows are applied relative to the others.
            SyncTableCollection syncTables = this.Configuration.SyncTables;
            syncTables.Add(new SyncTables.LookupFieldDataTypeSyncTable(_lookupDataSyncGroup));
            syncTables.Add(new SyncTables.LookupAlignmentSyncTable(_lookupDataSyncGroup));
            syncTables.Add(new SyncTables.LookupOrientationSyncTable(_lookupDataSyncGroup));

            syncTables.Add(new SyncTables.OrganisationSyncTable(_annotationSyncGroup));
            syncTables.Add(new SyncTables.ProjectSyncTable(_annotationSyncGroup));
            syncTables.Add(new SyncTables.CategorySyncTable(_annotationSyncGroup));
            syncTables.Add(new SyncTables.CategoryPageSyncTable(_annotationSyncGroup));
            syncTables.Add(new SyncTables.ProjectFieldDefinitionSyncTable(_annotationSyncGroup));
            syncTables.Add(new SyncTables.ProjectFieldDefinitionOptionSyncTable(_annotationSyncGroup));
            syncTables.Add(new SyncTables.ProjectFieldSyncTable(_annotationSyncGroup));
            syncTables.Add(new SyncTables.SheetSyncTable(_annotationSyncGroup));
            syncTables.Add(new SyncTables.SheetPageSyncTable(_annotationSyncGroup));
            syncTables.Add(new SyncTables.SheetPageOverlaySyncTable(_annotationSyncGroup));

            syncTables.Add(new SyncTables.ImageCategorySyncTable(_resourceSyncGroup));
            syncTables.Add(new SyncTables.ImageSyncTable(_resourceSyncGroup));
            syncTables.Add(new SyncTables.ProjectImageSyncTable(_resourceSyncGroup));

            syncTables.Add(new SyncTables.SyncStateSyncTable(_syncCompleteSyncGroup));
        }
    }
}
