/*
 * Routes callbacks onto a target thread's SynchronizationContext, normally a registered GUI
 * context. Threads list themselves while they are in a remote call. Invoke checks that list for
 * the destination thread: if the thread is listed, it queues the callback with Post; if not, it
 * waits for the callback with Send. Code reaches the single instance through Instance, and one of
 * the two static Register methods sets the mode and the target. After Close, Invoke drops
 * callbacks without running them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace SYLELIN.OctEngine.ConnectionManager
{     
    public sealed class CallbackThreadManager
    {
        private static volatile CallbackThreadManager _singletonInstance;
        /// <summary>
        /// Starts true, so until RegisterNoWpfDispatcher runs, InvokeOnGuiThread needs a registered
        /// context and throws without one.
        /// </summary>
        private static volatile bool _isWpfApplication = true;

        private volatile bool _isClosing;

        private SynchronizationContext _guiSyncronizationContext;
        private int _guiThreadId;

        /// <summary>
        /// Holds one thread id for each remote call in progress, so an id can appear more than
        /// once. Every access locks the list itself.
        /// </summary>
        private List<int> _blockedThreads = new List<int>();


        #region [Singleton Members]

        private CallbackThreadManager()
        { }

        /// <summary>
        /// Only Instance uses this lock, and only around its second null check.
        /// </summary>
        private static object _syncRoot = new Object();

        #endregion
        
        /// <summary>
        /// Adds one entry per call, so a thread in nested calls holds one entry for each.
        /// </summary>
        internal void StartRemoteCall()
        {
            int currentThreadId = Thread.CurrentThread.ManagedThreadId;

            lock (_blockedThreads)
            {
                _blockedThreads.Add(currentThreadId);
            }
        }

        /// <summary>
        /// Removes one of the thread's entries, so after a nested call the thread still counts as
        /// blocked while an outer call is running.
        /// </summary>
        internal void CompleteRemoteCall()
        {
            int currentThreadId = Thread.CurrentThread.ManagedThreadId;

            lock (_blockedThreads)
            {
                if (_blockedThreads.Contains(currentThreadId))
                {
                    // List.Remove drops only the first matching entry, so two nested calls need
                    // two completions before the thread stops counting as blocked. A thread with
                    // no entry is left alone.
                    _blockedThreads.Remove(currentThreadId);
                }
            }
        }

        internal void RegisterGuiSyncronizationContext(SynchronizationContext guiSyncronizationContext, int guiThreadId)
        {
            _guiSyncronizationContext = guiSyncronizationContext;
            _guiThreadId = guiThreadId;
        }

        internal void InvokeOnThisThread(Delegate method)
        {
            // DynamicInvoke passes no arguments, so the delegate must take none, and its return
            // value is discarded.
            method.DynamicInvoke();
        }

        internal void InvokeOnGuiThread(Delegate method)
        {
            if (_guiSyncronizationContext == null && _isWpfApplication)
            {
                throw new InvalidOperationException("No Gui Syncronization Context is registered, cannot invoke on unknown GUI thread.");
            }
            if (_isWpfApplication)
            {
                Invoke(method, _guiSyncronizationContext, _guiThreadId);
            }
            else
            {
                // Without a WPF dispatcher the callback runs on the caller's thread, and the
                // context stored by RegisterNoWpfDispatcher is not used.
                InvokeOnThisThread(method);
            }
        }

        internal void Invoke(Delegate method,
                             SynchronizationContext destinationSyncronizationContext,
                             int destinationThreadId)
        {
            if (_isClosing) //if the app is shutting down, don't execute callbacks
            {
                return;
            }

            var currentSyncronizationContext = SynchronizationContext.Current;
            // If we are on the destination thread, don't need to set up SynchronizationContext invokation
            // (Note that we compare the SynchronizationContext, not the ManagedThreadId, because WCF can use different 
            // threads for the service operation as they see fit, so as long as the calling thread is syncronized its fine
            if (currentSyncronizationContext == destinationSyncronizationContext)
            {
                method.DynamicInvoke();
                return;   
            }

            // The lock covers only the lookup. Send or Post runs outside it, so the list may
            // change before the callback executes.
            bool isDestinationThreadBlocked = false;
            lock (_blockedThreads)
            {
                if (_blockedThreads.Contains(destinationThreadId))
                {
                    isDestinationThreadBlocked = true;
                }
            }

            SendOrPostCallback func = delegate(Object arg)
            {
                method.DynamicInvoke();
            };

            if (!isDestinationThreadBlocked)
            {
                // Send blocks the caller until the destination thread has run the callback. When
                // that thread is listed as in a remote call, Post is used instead: it queues the
                // callback and returns at once.
                destinationSyncronizationContext.Send(func, null);
            }
            else
            {
                destinationSyncronizationContext.Post(func, null);
            }
        }

        internal static CallbackThreadManager Instance
        {
            get
            {
                // The volatile field lets this unlocked check skip the lock once the instance
                // exists. The locked check stops two racing threads from each creating an
                // instance.
                if (_singletonInstance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_singletonInstance == null)
                        {
                            _singletonInstance = new CallbackThreadManager();
                        }
                    }
                }

                return _singletonInstance;
            }
        }

        internal static void RegisterNoWpfDispatcher()
        {
            _isWpfApplication = false;

            var guiThreadId = Thread.CurrentThread.ManagedThreadId;
            // May be null on a thread without a context. That is harmless here because this mode
            // never reads the stored context.
            SynchronizationContext context = SynchronizationContext.Current;
            Instance.RegisterGuiSyncronizationContext(context, guiThreadId);
        }

        internal static void RegisterWpfDispatcher(Dispatcher dispatcher)
        {
            _isWpfApplication = true;

            // Invoke looks up this id in the blocked list, so the check tracks the dispatcher's
            // thread only when this runs on that thread.
            int guiThreadId = Thread.CurrentThread.ManagedThreadId;
            // SynchronizationContext has no == overload, so Invoke's comparison is by reference
            // and only this exact wrapper counts as the destination.
            DispatcherSynchronizationContext synchronizationContext = new DispatcherSynchronizationContext(dispatcher);
            Instance.RegisterGuiSyncronizationContext(synchronizationContext, guiThreadId);
        }

        internal void Close()
        {
            // Only Invoke reads this flag. InvokeOnThisThread and the non-WPF path of
            // InvokeOnGuiThread still run callbacks after Close.
            _isClosing = true;
        }
    }
}
