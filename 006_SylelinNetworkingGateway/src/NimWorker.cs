using System;
using LUCSharp;
using SYLELIN.Utility.Logging;

namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// Owns the NIM (through LUCSharp) for the whole service: starts it once the FIM server is bound,
    /// runs requests on it and ends it when the service stops.
    /// </summary>
    internal static class NimWorker
    {
        private static NIM _nim;
        private static volatile bool _nimIsRunning;
        private static readonly object _theLock = new object();

        public static bool NimIsRunning { get { return _nimIsRunning; } }

        public static void InitializeNim()
        {
            lock (_theLock)
            {
                try
                {
                    if (_nim == null)
                    {
                        _nim = new NIMLUImpl();
                        _nim.LuConfigUrl = NimConfig.WorkingConfigPath;
                    }
                    _nim.Init();
                    _nimIsRunning = true;
                    Logger.Log.Debug("NIM initialized.");
                }
                catch (Exception ex)
                {
                    _nimIsRunning = false;
                    Logger.Log.Error("Cannot initialize the NIM.", ex);
                }
            }
        }

        /// <summary>
        /// Shuts the NIM down and starts it again, so that it reads the working configuration anew.
        /// </summary>
        public static void RestartNim()
        {
            lock (_theLock)
            {
                try
                {
                    if (_nim != null && _nimIsRunning)
                    {
                        _nimIsRunning = false;
                        _nim.Shutdown();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.Error("Cannot shut the NIM down.", ex);
                }
                InitializeNim();
            }
        }

        public static void Exit()
        {
            lock (_theLock)
            {
                _nimIsRunning = false;
                if (_nim != null)
                {
                    _nim.Exit();
                }
            }
        }

        /// <summary>
        /// Requests run side by side unless UndocumentedSettings.RestrictConcurrency is set.
        /// </summary>
        public static NIMResponse Execute(NimRequest request)
        {
            if (UndocumentedSettings.RestrictConcurrency)
            {
                lock (_theLock)
                {
                    return _nim.Execute(request.XmlData, request.BinData);
                }
            }
            return _nim.Execute(request.XmlData, request.BinData);
        }
    }
}
