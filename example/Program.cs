/*
 * Example application: syncs its local database once with the data service and prints what the
 * library reports, including the files it would move.
 * Usage: Example.exe BASE_URL DATABASE ORGANISATION_ID USER_ID USER_NAME PASSWORD
 */
using System;
using System.Data;
using System.Security;
using System.Threading;
using Alralor.Synchronisation.Client;
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Example
{
    /// <summary>
    /// Runs one sync of the local database against the data service and reports its events on the
    /// console. Main builds the agent and the manager from the arguments, registers this object as
    /// the IFileSyncHandler through FileSyncManager, hooks the manager's events, then starts the
    /// sync and polls until it ends. The exit code is 1 once the SyncException handler has run,
    /// otherwise 0. The two handler methods only print what they are given.
    /// </summary>
    public class Program : IFileSyncHandler
    {
        public static int Main(string[] args)
        {
            SecureString password = new SecureString();
            // With fewer than six arguments, indexing args throws IndexOutOfRangeException before
            // anything is synced.
            foreach (char c in args[5])
            {
                password.AppendChar(c);
            }
            // The Guid constructor throws FormatException unless args[2] and args[3] are
            // well-formed Guids.
            AlralorSyncAgent agent = new AlralorSyncAgent("Data Source=" + args[1], new Guid(args[2]), new Guid(args[3]));
            bool failed = false;
            using (AlralorSyncManager manager = new AlralorSyncManager(agent, args[0], args[4], password))
            {
                new FileSyncManager(manager).RegisterSyncTable("Resource", "Image", "FileName", new Program());
                manager.SyncStarting += (s, e) => Console.WriteLine("Sync starting");
                manager.SyncProgress += (s, e) => Console.WriteLine("Synced group {0} ({1}%)", e.GroupName, e.PercentCompleted);
                manager.SyncCompleted += (s, e) =>
                {
                    // The cast throws InvalidCastException if the manager raises this event with
                    // any other event args type.
                    AlralorSyncCompletedEventArgs completed = (AlralorSyncCompletedEventArgs)e;
                    Console.WriteLine(SyncManager.SyncStatsToString(completed.SyncStatistics));
                    Console.WriteLine("Conflicts detected: {0}", completed.ConflictsDetected);
                    foreach (DataTable table in completed.Changes.Tables)
                    {
                        Console.WriteLine("{0}: {1} row(s)", table.TableName, table.Rows.Count);
                    }
                };
                manager.SyncException += (s, e) =>
                {
                    Console.WriteLine("SyncException: {0}", e.Exception.Message);
                    e.IsHandled = true;
                    // The lambda captures failed, so Main can read it after the loop to choose the
                    // exit code.
                    failed = true;
                };

                manager.Synchronize();
                // Polling in 100 ms steps keeps the using block, and so the manager's disposal,
                // from ending while the manager still reports a run in progress.
                while (manager.IsSynchronizing)
                {
                    Thread.Sleep(100);
                }
            }
            return failed ? 1 : 0;
        }

        public void DownloadFile(SyncSession syncSession, FileState fileState, string fileName)
        {
            Console.WriteLine("DownloadFile {0} {1}", fileState, fileName);
        }

        public void UploadFile(SyncSession syncSession, FileState fileState, string fileName)
        {
            Console.WriteLine("UploadFile {0} {1}", fileState, fileName);
        }
    }
}
