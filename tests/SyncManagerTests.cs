/*
 * Checks SyncManager's run control. A sync started by hand runs on another thread and ignores a
 * second start. Background syncs follow the timer interval and stop when the interval goes
 * negative, when background sync is turned off or when the manager is disposed. The tests also
 * cover failures surfacing through SyncException, statistics formatted as text, and Dispose
 * detaching the handlers. Because every run is asynchronous, the tests poll IsSynchronizing or a
 * run counter with short sleeps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Synchronization.Data;
using Xunit;

namespace Alralor.Synchronisation.Client.Tests
{
    public class SyncManagerTests
    {
        [Fact]
        public void A_sync_by_hand_runs_once_on_its_own_thread_and_reports_its_steps()
        {
            Sync.ResetServer();
            using (AlralorSyncManager manager = Sync.NewManager(Sync.NewDatabase()))
            {
                List<string> events = new List<string>();
                int callerThread = Thread.CurrentThread.ManagedThreadId;
                // Records whether the run is a background one and whether the handler runs off the
                // calling thread.
                manager.SyncStarting += (s, e) => events.Add("starting " + ((SyncStartingEventArgs)e).IsBackgroundSync + " " + (Thread.CurrentThread.ManagedThreadId != callerThread));
                manager.SyncProgress += (s, e) => events.Add("progress " + e.GroupName);

                manager.Synchronize();
                // Synchronize returns while the run is still going; the next call during that run
                // starts nothing, so only one starting event is recorded.
                Assert.True(manager.IsSynchronizing);
                manager.Synchronize();
                // Run subscribes and waits; the expected events show a single start followed by
                // one progress event per group, in configuration order.
                SyncCompletedEventArgs completed = Sync.Run(manager);

                Assert.False(manager.IsSynchronizing);
                Assert.Equal(new[] { "starting False True", "progress LookupData", "progress Annotation", "progress Resource", "progress SyncComplete" }, events);
                Assert.True(completed.Succeeded);
                Assert.Equal(7, completed.SyncStatistics.DownloadChangesApplied);
            }
        }

        [Fact]
        public void Background_syncs_run_on_the_timer_until_the_interval_is_negative()
        {
            Sync.ResetServer();
            using (AlralorSyncManager manager = Sync.NewManager(Sync.NewDatabase()))
            {
                int runs = 0;
                bool backgroundFlags = true;
                manager.SyncStarting += (s, e) =>
                {
                    runs++;
                    // Every run must report a background sync both in its arguments and on the
                    // manager.
                    backgroundFlags &= ((SyncStartingEventArgs)e).IsBackgroundSync && manager.IsBackgroundSync;
                };
                manager.SyncException += (s, e) => e.IsHandled = true;
                // The interval is set before enabling, so the first background run already uses
                // it.
                manager.BackgroundSyncInterval = 1;
                manager.BackgroundSyncEnabled = true;

                for (int i = 0; i < 500 && runs < 2; i++)
                {
                    Thread.Sleep(10);
                }
                // A negative interval stops further runs; after the current run ends and a further
                // 1.5 seconds pass, the count must not have grown.
                manager.BackgroundSyncInterval = -1;
                Sync.WaitWhileSynchronizing(manager);
                int runsWhenStopped = runs;
                Thread.Sleep(1500);

                Assert.Equal(2, runsWhenStopped);
                Assert.True(backgroundFlags);
                Assert.Equal(runsWhenStopped, runs);
                Assert.False(manager.IsBackgroundSync);
            }
        }

        [Fact]
        public void Background_sync_stays_off_when_turned_off_or_disposed_during_a_run()
        {
            Sync.ResetServer();
            using (AlralorSyncManager manager = Sync.NewManager(Sync.NewDatabase()))
            {
                manager.BackgroundSyncEnabled = true;
                // Background sync is turned off from inside the completed event, and the flag must
                // stay off afterwards.
                manager.SyncCompleted += (s, e) => manager.BackgroundSyncEnabled = false;
                Sync.Run(manager);

                Assert.False(manager.BackgroundSyncEnabled);
            }

            AlralorSyncManager disposed = Sync.NewManager(Sync.NewDatabase());
            disposed.BackgroundSyncEnabled = true;
            // Disposing from inside SyncCompleted must still let Run receive the arguments and
            // leave background sync off.
            disposed.SyncCompleted += (s, e) => disposed.Dispose();

            Assert.NotNull(Sync.Run(disposed));
            Assert.False(disposed.BackgroundSyncEnabled);
        }

        [Fact]
        public void A_failed_run_raises_SyncException_and_clears_the_running_flag()
        {
            // FreePort returns a port that nothing listens on, so the connection fails.
            string closedUrl = "net.tcp://127.0.0.1:" + Sync.FreePort() + "/";

            using (AlralorSyncManager manager = Sync.NewManager(Sync.NewDatabase(), closedUrl))
            {
                Exception error = null;
                manager.SyncException += (s, e) => error = e.Exception;

                // Run returns null because no completed event arrived; the handler saw the
                // exception, and the running flag is clear again.
                Assert.Null(Sync.Run(manager));
                Assert.NotNull(error);
                Assert.False(manager.IsSynchronizing);
            }
        }

        [Fact]
        public void Statistics_are_described_as_successes_and_failures()
        {
            SyncStatistics statistics = Sync.Run(Sync.NewManager(Sync.NewDatabase())).SyncStatistics;

            // Only the applied download count varies here; the text uses CRLF line breaks, tab
            // indents and a "Failures" heading without a colon.
            Assert.Equal("Success:\r\n\tUploaded: 0\r\n\tDownloaded: " + statistics.DownloadChangesApplied + "\r\n\r\nFailures\r\n\tUploaded: 0\r\n\tDownloaded: 0",
                SyncManager.SyncStatsToString(statistics));
        }

        [Fact]
        public void Dispose_releases_the_events_and_the_timer()
        {
            AlralorSyncManager manager = Sync.NewManager(Sync.NewDatabase());
            int completedBeforeDispose = 0;
            manager.SyncCompleted += (s, e) => completedBeforeDispose++;

            manager.Dispose();
            // After Dispose the SyncCompleted handler attached before it is never called, and
            // setting BackgroundSyncEnabled throws ObjectDisposedException.
            Sync.Run(manager);

            Assert.Equal(0, completedBeforeDispose);
            Assert.Throws<ObjectDisposedException>(() => manager.BackgroundSyncEnabled = true);
        }
    }
}
