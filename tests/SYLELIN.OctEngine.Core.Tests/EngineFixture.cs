/*
 * Gives each engine test a fresh copy of the shipped configuration in its own temporary folder,
 * builds the engine from that copy through the static OctManager, and deletes the folder again on
 * dispose. Wait<T> turns an asynchronous engine event into a blocking call with a timeout. Tests
 * run one at a time, because OctManager holds a single controller that every test replaces.
 */
using System;
using System.IO;
using System.Threading;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SYLELIN.OctEngine.Core.Tests
{
    /// <summary>Creates the engine from a copy of the shipped OctEngine.xml in a temporary folder.</summary>
    public abstract class EngineTest : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form is 32 hex digits without hyphens, so each test instance gets a
        /// folder of its own and tests never share or inherit a configuration.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "OctEngineTests", Guid.NewGuid().ToString("N"));
        protected string Config { get { return Path.Combine(Folder, "OctEngine.xml"); } }

        protected EngineTest()
        {
            Directory.CreateDirectory(Folder);
            // Tests may rewrite this copy freely, because the shipped file in the output folder
            // stays untouched.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OctEngine.xml"), Config);
        }

        protected IAcquisitionController CreateEngine(bool initialize = true)
        {
            // Each call replaces the controller held by OctManager, so the latest test owns it.
            OctManager.Create(OctControllerType.ZOptics, Config);
            if (initialize) OctManager.OctEngineController.Initialize();
            return OctManager.OctEngineController;
        }

        /// <summary>Subscribes, runs start and returns the first event's args (TimeoutException after timeoutMs).</summary>
        protected static T Wait<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Action start, int timeoutMs = 10000)
        {
            T result = default(T);
            var done = new ManualResetEvent(false);
            EventHandler<T> handler = (s, e) => { result = e; done.Set(); };
            // The handler is subscribed before start runs, so an event raised synchronously inside
            // start is still caught.
            subscribe(handler);
            try
            {
                // The handler is removed in the finally block on success and on timeout alike.
                start();
                if (!done.WaitOne(timeoutMs)) throw new TimeoutException(typeof(T).Name + " did not arrive.");
            }
            finally { unsubscribe(handler); }
            return result;
        }

        public void Dispose()
        {
            if (OctManager.OctEngineController != null) OctManager.OctEngineController.Dispose();
            // An IOException, for example from a file that is still open, leaves the folder behind
            // instead of failing the test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
