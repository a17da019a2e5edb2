/*
 * Runs sessions of a Sync Services SyncAgent one at a time on a dedicated thread. A run is started
 * either by a caller or by a timer that fires at a configurable interval in seconds. The agent's
 * progress is passed on, and this class raises its own starting, completed and exception events.
 * Synchronize checks and sets the running flag under _syncLock. SynchronizeInternal then pauses
 * the timer, raises SyncStarting, runs the agent, raises SyncCompleted or SyncException, clears
 * the flag and restarts the timer. Handlers whose target is a WPF DispatcherObject run on that
 * object's dispatcher, and others run on the raising thread.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Synchronization;
using Microsoft.Synchronization.Data;

namespace Alralor.Synchronisation.Client
{
    public class SyncManager: IDisposable
    {
        /// <summary>
        /// Created lazily by Events and disposed in Dispose; each static key object below picks out
        /// one event's handler chain in this list.
        /// </summary>
        private EventHandlerList _events;
        private static readonly object SyncStartingEventKey = new object();
        private static readonly object SyncCompletedEventKey = new object();
        private static readonly object SyncProgressEventKey = new object();
        private static readonly object SyncExceptionEventKey = new object();

        /// <summary>
        /// _syncLock guards the two run-state flags, so the check-and-set in Synchronize lets only
        /// one run start; SetState takes it before _backgroundSyncLock, so code holding both must
        /// keep that order.
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// Guards the handler lists and their lazy creation; handlers are always invoked outside
        /// it, from a copied invocation list.
        /// </summary>
        private readonly object _eventLock = new object();

        private bool _isSynchronizing;
        private bool _isBackgroundSync;

        /// <summary>
        /// Created stopped; UpdateTimer sets both its due time and its period, so once started it
        /// keeps ticking until stopped again.
        /// </summary>
        private Timer _backgroundTimer;
        /// <summary>
        /// Seconds; a negative value set through BackgroundSyncInterval is stored as
        /// Timeout.Infinite (-1), which UpdateTimer treats as stop.
        /// </summary>
        private int _backgroundSyncInterval = 300; // Default to sync every 5 minutes.

        private bool _backgroundSyncEnabled;
        /// <summary>
        /// Guards _backgroundSyncEnabled, _backgroundSyncInterval and every timer change, and is
        /// also taken in SynchronizeInternal to pause and resume the timer around a run.
        /// </summary>
        private readonly object _backgroundSyncLock = new object();
        private readonly TraceSource _traceSource = new TraceSource("Alralor.Synchronisation.Client");

        private SyncAgent _syncAgent;
        /// <summary>
        /// Holds only the thread of the most recent run.
        /// </summary>
        private Thread _syncThread;

        public SyncManager(SyncAgent syncAgent)
        {
            _syncAgent = syncAgent;

            // Bubble directly through...
            _syncAgent.SessionProgress += SyncAgent_SessionProgress;
            // StateChanged is only traced (see SyncAgent_StateChanged); no event of this class is
            // raised for it.
            _syncAgent.StateChanged += SyncAgent_StateChanged;

            // Infinite due time and period mean no tick happens until BackgroundSyncEnabled is set
            // to true.
            _backgroundTimer = new Timer(BackgroundTimer_Callback, null, Timeout.Infinite, Timeout.Infinite);

        }

        public bool BackgroundSyncEnabled
        {
            get
            {
                lock (_backgroundSyncLock)
                {
                    return _backgroundSyncEnabled;
                }
            }

            set
            {
                lock (_backgroundSyncLock)
                {
                    // Only a real change touches the timer, so setting true twice does not reset
                    // the countdown; enabling while the interval is Timeout.Infinite leaves the
                    // flag true but the timer stopped.
                    if (_backgroundSyncEnabled != value && _backgroundTimer != null)
                    {
                        if (value)
                        {
                            UpdateTimer(_backgroundSyncInterval);
                        }
                        else
                        {
                            UpdateTimer(Timeout.Infinite);
                        }
                        _backgroundSyncEnabled = value;
                    }
                }
            }
        }

        /// <summary>
        /// Callers hold _backgroundSyncLock. A value of 0 fires once at once and never repeats,
        /// since System.Threading.Timer treats a zero period as no repeat.
        /// </summary>
        private void UpdateTimer(int timeout)
        {
            if (_backgroundTimer != null)
            {
                if (timeout == Timeout.Infinite)
                {
                    _backgroundTimer.Change(Timeout.Infinite, Timeout.Infinite); // Stop
                }
                else
                {
                    // Convert seconds to milliseconds
                    _backgroundTimer.Change(timeout * 1000, timeout * 1000);
                }
            }
        }
        
        public int BackgroundSyncInterval
        {
            get
            {
                lock (_backgroundSyncLock)
                {
                    return _backgroundSyncInterval;
                }
            }

            set
            {
                lock (_backgroundSyncLock)
                {
                    // Disabling first stops the timer so a new interval always starts a fresh
                    // countdown; reading and setting BackgroundSyncEnabled re-enters the same
                    // lock, which Monitor allows.
                    bool previous = BackgroundSyncEnabled;
                    BackgroundSyncEnabled = false;
                    // A negative value leaves background sync off even if it was on; 0 or more
                    // restarts it when it was on, e.g. 60 gives the next tick 60000 ms after this
                    // call.
                    if (value < 0)
                    {
                        _backgroundSyncInterval = Timeout.Infinite;
                    }
                    else
                    {
                        _backgroundSyncInterval = value;
                        if (previous)
                        {
                            // Restart it, resetting the timeout...
                            BackgroundSyncEnabled = true;
                        }
                    }
                }


            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; if a run is already in progress, Synchronize returns at
        /// once and the tick is dropped.
        /// </summary>
        private void BackgroundTimer_Callback(object state)
        {
            Synchronize(true);
        }

        public SyncAgent SyncAgent
        {
            get { return _syncAgent; }
        }

        #region Eventing

        private void SyncAgent_SessionProgress(object sender, SessionProgressEventArgs e)
        {
            OnSyncProgress(e);
        }

        protected EventHandlerList Events
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the list exists, and
                // the inner test stops two threads both creating one.
                if (_events == null)
                {
                    lock (_eventLock)
                    {
                        if (_events == null)
                        {
                            _events = new EventHandlerList();
                        }
                    }
                }

                return _events;
            }
        }

        #region StateChanged

        private void SyncAgent_StateChanged(object sender, SessionStateChangedEventArgs e)
        {
            _traceSource.TraceInformation("StateChanged {0}", e.SessionState);
        }

        #endregion

        #region SyncStarting

        /// <summary>
        /// Raised when a synchronization run is about to start.
        /// </summary>
        public event EventHandler<EventArgs> SyncStarting
        {
            add
            {
                lock (_eventLock)
                {
                    Events.AddHandler(SyncStartingEventKey, value);
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    Events.RemoveHandler(SyncStartingEventKey, value);
                }
            }
        }

        /// <summary>
        /// Handlers are registered as EventHandler&lt;EventArgs&gt;, so EventArgs is the type
        /// argument here for the cast in RaiseEvent to match; handlers can cast e back to
        /// SyncStartingEventArgs.
        /// </summary>
        protected virtual void OnSyncStarting(SyncStartingEventArgs e)
        {
            _traceSource.TraceInformation("SyncStarting - IsBackgroundSync={0}", e.IsBackgroundSync);
            this.RaiseEvent<EventArgs>(SyncStartingEventKey, e);
        }

        #endregion

        #region SyncProgress

        public event EventHandler<SessionProgressEventArgs> SyncProgress
        {
            add
            {
                lock (_eventLock)
                {
                    Events.AddHandler(SyncProgressEventKey, value);
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    Events.RemoveHandler(SyncProgressEventKey, value);
                }
            }
        }

        protected virtual void OnSyncProgress(SessionProgressEventArgs e)
        {
            this.RaiseEvent(SyncProgressEventKey, e);
        }

        #endregion

        #region SyncCompleted

        public event EventHandler<SyncCompletedEventArgs> SyncCompleted
        {
            add
            {
                lock (_eventLock)
                {
                    Events.AddHandler(SyncCompletedEventKey, value);
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    Events.RemoveHandler(SyncCompletedEventKey, value);
                }
            }
        }

        /// <summary>
        /// SynchronizeInternal raises this only after the agent returns, so Succeeded is true
        /// there; statistics are traced only for successful runs.
        /// </summary>
        protected virtual void OnSyncCompleted(SyncCompletedEventArgs e)
        {
            if (e.Succeeded)
            {
                _traceSource.TraceInformation("SyncCompleted - IsBackgroundSync={0}\r\n{1}", e.IsBackgroundSync, SyncStatsToString(e.SyncStatistics));
            }
            this.RaiseEvent(SyncCompletedEventKey, e);
        }

        /// <summary>
        /// Example: 4 uploaded, 10 downloaded and 0 and 1 failed gives Uploaded: 4 and Downloaded:
        /// 10 under Success, and Uploaded: 0 and Downloaded: 1 under Failures; a null argument
        /// throws NullReferenceException.
        /// </summary>
        public static string SyncStatsToString(SyncStatistics syncStats)
        {
            return String.Format(CultureInfo.CurrentCulture, "Success:\r\n\tUploaded: {0}\r\n\tDownloaded: {1}\r\n\r\nFailures\r\n\tUploaded: {2}\r\n\tDownloaded: {3}", syncStats.UploadChangesApplied, syncStats.DownloadChangesApplied, syncStats.UploadChangesFailed, syncStats.DownloadChangesFailed);
        }
        #endregion

        #region SyncException

        public event EventHandler<SyncExceptionEventArgs> SyncException
        {
            add
            {
                lock (_eventLock)
                {
                    Events.AddHandler(SyncExceptionEventKey, value);
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    Events.RemoveHandler(SyncExceptionEventKey, value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns true if any handler set IsHandled, and the local flag stays true even if a later
        /// handler clears it. Dispatcher targets are invoked at Normal priority rather than
        /// Background, and Invoke blocks the sync thread until each handler returns.
        /// </summary>
        protected virtual bool OnSyncException(SyncExceptionEventArgs e)
        {
            EventHandler<SyncExceptionEventArgs> exceptionHandlers;
            Delegate[] invocationList = null;
            bool isHandled = false;

            //
            // Copy over the wait event handlers while under a lock
            //
            lock (_eventLock)
            {
                exceptionHandlers = (EventHandler<SyncExceptionEventArgs>)Events[SyncExceptionEventKey];

                if (exceptionHandlers != null)
                {
                    invocationList = exceptionHandlers.GetInvocationList();
                }
            }

            if (invocationList != null)
            {
                //
                // Invoke through the callbacks
                //
                foreach (Delegate d in invocationList)
                {
                    EventHandler<SyncExceptionEventArgs> current = (EventHandler<SyncExceptionEventArgs>)d;

                    // A static handler has a null Target and so runs directly on the sync thread,
                    // as do handlers on objects that are not DispatcherObjects.
                    DispatcherObject target = current.Target as DispatcherObject;
                    if (target == null)
                    {
                        current(this, e);
                    }
                    else
                    {
                        target.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, current, this, e);
                    }
                    if (e.IsHandled)
                    {
                        isHandled = true;
                    }
                }
            }

            TraceSyncException(isHandled, e.Exception, e.IsBackgroundSync);
            return isHandled;
        }

        private void TraceSyncException(bool isHandled, Exception exception, bool isBackgroundSync)
        {
            // The {0} slot receives the words Handled or Unhandled rather than the bool; handled
            // exceptions are traced as warnings, others as errors.
            string message = "SyncException (Handled={0}, IsBackgroundSync={1})\r\n{2}";
            if (isHandled)
            {
                _traceSource.TraceEvent(TraceEventType.Warning, 1, message, "Handled", isBackgroundSync, exception);
            }
            else
            {
                _traceSource.TraceEvent(TraceEventType.Error, 1, message, "Unhandled", isBackgroundSync, exception);
            }                       
        }

        /// <summary>
        /// Invokes a snapshot of the handlers, so handlers added or removed while raising take
        /// effect next time. The cast below needs T to match the type the handlers were registered
        /// with. Dispatcher handlers run synchronously at Background priority, blocking the raising
        /// thread until they return.
        /// </summary>
        private void RaiseEvent<T>(object eventKey, T e) where T: EventArgs
        {
            EventHandler<T> handlers;
            Delegate[] invocationList = null;

            //
            // Copy over the wait event handlers while under a lock
            //
            lock (_eventLock)
            {
                handlers = (EventHandler<T>)Events[eventKey];

                if (handlers != null)
                {
                    invocationList = handlers.GetInvocationList();
                }
            }

            if (invocationList != null)
            {
                //
                // Invoke through the callbacks
                //
                foreach (Delegate d in invocationList)
                {
                    EventHandler<T> current = (EventHandler<T>)d;

                    DispatcherObject target = current.Target as DispatcherObject;
                    if (target == null)
                    {
                        current(this, e);
                    }
                    else
                    {
                        target.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, current, this, e);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Starts a manual synchronization session.
        /// </summary>
        public void Synchronize()
        {
            this.Synchronize(false);
        }

        /// <summary>
        /// Starts a synchronization session on a separate thread, unless one is already running.
        /// </summary>
        /// <param name="isBackgroundSync"></param>
        private void Synchronize(bool isBackgroundSync)
        {
            // Check and set happen under one lock, so two racing callers start only one run; the
            // caller that loses gets no indication.
            lock (_syncLock)
            {
                if (this.IsSynchronizing)
                {
                    // NOP
                    return;
                }

                // The flag is set before the thread starts, so IsSynchronizing is already true
                // when Synchronize returns.
                SetState(isSynchronizing: true, isBackgroundSync: isBackgroundSync);
            }

            // A new Thread is a foreground thread by default, so the process does not exit while a
            // run is active.
            _syncThread = new Thread(SynchronizeInternal);
            _syncThread.Name = "Data Synchronization";
            _syncThread.Start();
        }

        private void SynchronizeInternal()
        {
            SyncStatistics syncStats = null;
            bool succeeded = false;

            bool isBackgroundSync;
            bool wasBackgroundSyncEnabled;

            bool endRegionRequired = false;

            // Pausing the timer means no tick fires mid-session and the next interval counts from
            // the end of this run; the run's background flag is read here for the events.
            lock (_backgroundSyncLock)
            {
                isBackgroundSync = _isBackgroundSync;
                wasBackgroundSyncEnabled = _backgroundSyncEnabled;
                if (wasBackgroundSyncEnabled)
                {
                    // Temporarily stop it; the flag stays on, so a caller can still turn it off...
                    UpdateTimer(Timeout.Infinite);
                }
            }
            try
            {
                try
                {
                    // BeginCriticalRegion tells the host that an abort or unhandled exception here
                    // may affect other work in the AppDomain; endRegionRequired pairs
                    // EndCriticalRegion with it.
                    Thread.BeginCriticalRegion();
                    endRegionRequired = true;
                    OnSyncStarting(new SyncStartingEventArgs(isBackgroundSync));
                    // Blocks this thread for the whole session; SessionProgress is forwarded as
                    // SyncProgress while it runs.
                    syncStats = _syncAgent.Synchronize();
                    succeeded = true;
                    OnSyncCompleted(new SyncCompletedEventArgs(syncStats, succeeded, isBackgroundSync));
                }
                catch (Exception ex)
                {
                    // Exceptions thrown by SyncStarting or SyncCompleted handlers also land here,
                    // so a throwing SyncCompleted handler is reported as a sync exception after a
                    // successful run.
                    bool exceptionHandled = OnSyncException(new SyncExceptionEventArgs(ex, isBackgroundSync));
                    if (exceptionHandled == false)
                    {
                        //
                        // Re-throw so we don't hide any "unexpected" exceptions...
                        //  
                        throw;
                    }
                }
            }
            finally
            {
                // Runs even when the exception is rethrown, so the running flag is always cleared;
                // a rethrow skips the timer resume below, leaving background sync off.
                SetState(isSynchronizing: false, isBackgroundSync: false);
                if (endRegionRequired)
                {
                    Thread.EndCriticalRegion();
                }
            }

            lock (_backgroundSyncLock)
            {
                // Only resumes if background sync was on when the run began and is on still, e.g.
                // with the 300-second default the next tick comes 300 seconds after this run ended.
                if (wasBackgroundSyncEnabled && _backgroundSyncEnabled)
                {
                    // Resume it with reset timeout...
                    UpdateTimer(_backgroundSyncInterval);
                }
            }
        }

        public bool IsSynchronizing
        {
            get
            {
                lock (_syncLock)
                {
                    return _isSynchronizing;
                }
            }
        }

        public bool IsBackgroundSync
        {
            get
            {
                lock (_syncLock)
                {
                    return _isBackgroundSync;
                }
            }
        }

        /// <summary>
        /// The background flag is forced to false whenever isSynchronizing is false, so
        /// IsBackgroundSync is true only during a background run.
        /// </summary>
        private void SetState(bool isSynchronizing, bool isBackgroundSync)
        {

            lock (_syncLock)
            {
                _isSynchronizing = isSynchronizing;
                lock (_backgroundSyncLock)
                {
                    if (isSynchronizing)
                    {
                        _isBackgroundSync = isBackgroundSync;
                    }
                    else
                    {
                        _isBackgroundSync = false;
                    }
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released; otherwise events, agent (its errors
        /// swallowed), trace source and timer are released in that order.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_events != null)
                {
                    _events.Dispose();
                    _events = null;
                }

                try
                {
                    _syncAgent.Dispose();
                }
                catch
                {
                    // ignore
                }

                _traceSource.Close();
                lock (_backgroundSyncLock)
                {
                    // Turned off under the lock, so a run still going does not resume the
                    // disposed timer.
                    _backgroundSyncEnabled = false;
                    _backgroundTimer.Dispose();
                }
            }
        }
    }
}
