/*
 * Runs a data sync against the web service with stored credentials and gathers what the server
 * changed and whether conflicts arose. Each sync opens a new service client in OnSyncStarting,
 * signs in, tells the service a sync is starting and installs a proxy as the remote provider.
 * While the sync runs, provider events fold each applied change set into an accumulated set, and
 * failed non-lookup changes raise the conflict flag. OnSyncCompleted tells the service the sync
 * has finished, disposes of the proxy and passes the accumulated changes and the flag to
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Security;
using Alralor.Common;

using System.ServiceModel;
using Microsoft.Synchronization;
using Microsoft.Synchronization.Data;
using Microsoft.Synchronization.Data.SqlServerCe;
using Alralor.Synchronisation.Client.AlralorSyncService1_1;

namespace Alralor.Synchronisation.Client
{
    /// <summary>
    /// Manages syncing the full stack of data and files
    /// </summary>
    public class AlralorSyncManager : SyncManager
    {
        // The path within Alralor that contains the DataService.svc file
        const string DataServicePath = "Data/v1_1/DataService.svc";

        string _username;
        SecureString _password;
        bool _conflictsDetected;
        string _syncServiceUrl;
        /// <summary>
        /// Server changes applied during the current sync; it is replaced with an empty set at each
        /// start, so one sync's rows don't carry into the next.
        /// </summary>
        DataSet _changes = new DataSet();
        AlralorSyncContractClient _contractClient;
        /// <summary>
        /// Holds the change set from ApplyingChanges until ChangesApplied merges it, relying on the
        /// provider raising those two events in that order.
        /// </summary>
        DataSet _lastChange;

        #region Public Interface

        /// <summary>
        /// Creates a new AlralorSyncManager to manage synchronising files and data
        /// </summary>
        /// <param name="syncAgent">The SyncAgent that shall do the sync</param>
        /// <param name="syncServiceBaseUrl">The base URL of the data service</param>
        /// <param name="username">Username for the service</param>
        /// <param name="password">Password for the service</param>
        public AlralorSyncManager(SyncAgent syncAgent, string syncServiceBaseUrl,
                                    string username, SecureString password)
            : base(syncAgent)
        {
            _username = username;
            _password = password;
            // This is plain concatenation, so the base URL needs a trailing slash. A base ending
            // in "/svc/" gives "/svc/Data/v1_1/DataService.svc", while one ending in "/svc" gives
            // "/svcData/v1_1/DataService.svc".
            _syncServiceUrl = syncServiceBaseUrl + DataServicePath;

            // The cast throws InvalidCastException if the local provider is not the
            // compact-database provider.
            SqlCeClientSyncProvider provider = (SqlCeClientSyncProvider)SyncAgent.LocalProvider;
            provider.ApplyingChanges += new EventHandler<ApplyingChangesEventArgs>(LocalProvider_ApplyingChanges);
            provider.ChangesApplied += new EventHandler<ChangesAppliedEventArgs>(LocalProvider_ChangesApplied);
            provider.ApplyChangeFailed += new EventHandler<ApplyChangeFailedEventArgs>(LocalProvider_ApplyChangeFailed);
        }


        /// <summary>
        /// True if conflicts were detected during the last synchronisation 
        /// </summary>
        public bool ConflictsDetected
        {
            // Reset to false at the start of each sync, so after OnSyncCompleted it reflects only
            // that sync.
            get { return _conflictsDetected; }
        }

        /// <summary>
        /// Sets the conflict state (sytem will think there are conflicts)
        /// </summary>
        public void SetConflict()
        {
            _conflictsDetected = true;
        }

        #endregion


        void LocalProvider_ApplyingChanges(object sender, ApplyingChangesEventArgs e)
        {
            _lastChange = e.Changes;
        }


        void LocalProvider_ChangesApplied(object sender, ChangesAppliedEventArgs e)
        {
            _changes.Merge(_lastChange);
        }


        void LocalProvider_ApplyChangeFailed(object sender, ApplyChangeFailedEventArgs e)
        {
            // Ignore conflicts on lookup tables, if a lookup table resolves, 
            // it will appear as a conflict.  Wont appear to effect anything though.
            if (!e.Conflict.ServerChange.TableName.StartsWith("Lookup"))
            {
                SetConflict();
            }
        }

        protected override void OnSyncStarting(SyncStartingEventArgs e)
        {
            // A new client is created for each sync, because SyncComplete is a terminating
            // operation on a session-based contract.
            _contractClient = new AlralorSyncContractClient();
            _contractClient.Endpoint.Address = new EndpointAddress(_syncServiceUrl);
            // Reset all changes for this sync operation
            _changes = new DataSet();

            StringBuilder pass = _password.Decrypt();
            _contractClient.ClientCredentials.UserName.UserName = _username;
            _contractClient.ClientCredentials.UserName.Password = pass.ToString();
            // Clears the builder's characters once they have been copied into the credential
            // string.
            pass.Remove(0, pass.Length);

            // Called before RemoteProvider is replaced and before the conflict flag is reset, so a
            // sign-in or connection failure throws before either happens.
            _contractClient.SyncStarting();
            SyncAgent.RemoteProvider = new ServerSyncProviderProxy(_contractClient);

            _conflictsDetected = false;

            base.OnSyncStarting(e);
        }

        protected override void OnSyncCompleted(SyncCompletedEventArgs e)
        {
            // If the sync operation succeeded, tell the server the sync is complete
            if (e.Succeeded)
            {
                try
                {
                    AlralorSyncAgent alralorAgent = (AlralorSyncAgent)SyncAgent;

                    // A true reply from the service counts as a conflict, in addition to any
                    // raised by ApplyChangeFailed. Any exception from the call is swallowed, so
                    // the cleanup and the completion event below still run.
                    if (_contractClient.SyncComplete())
                    {
                        SetConflict();
                    }
                }
                catch (Exception)
                {
                }
            }

            // We should not leave the password hanging around in memory
            _contractClient.ClientCredentials.UserName.Password.Zero();
            // The proxy is disposed of after every sync, whether it succeeded or not; the next
            // OnSyncStarting installs a new one.
            SyncAgent.RemoteProvider.Dispose();

            // Listeners receive the server changes merged during this sync and the final conflict
            // flag, alongside the original completion arguments.
            base.OnSyncCompleted(new AlralorSyncCompletedEventArgs(e, _changes.DeepClone(), _conflictsDetected));
        }
    }
}
