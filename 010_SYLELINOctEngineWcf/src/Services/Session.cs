/*
 * Holds one client's per-session state: its id, the SessionEventAgent that carries its event
 * subscriptions, a last-access time read from ConsistentClock, and a frame-display interval.
 * SessionIndex creates it and calls Touch on each lookup so IdleTimeSpan reflects the last use.
 * SessionIndex also disposes it on close, which disposes the agent.
 */
using System;
using SYLELIN.OctEngine.Wcf.Services.Host;
using SYLELIN.OctEngine.Wcf.Services.Utility;

namespace SYLELIN.OctEngine.Wcf.Services
{
    /// <summary>Users session data class.</summary>
    internal class Session : IDisposable
    {
        #region Private fields

        private readonly int _sessionId;
        private readonly SessionEventAgent _sessionEventAgent;
        private DateTime _lastAccessed;
        /// <summary>
        /// Starts at 1; the property below has no range check, so zero or negative values are
        /// stored as given.
        /// </summary>
        private int _displayEveryNthBscanFrameDuringOptimization = 1;

        #endregion

        #region Constructor

        /// <summary>Constructor.</summary>
        /// <param name="sessionId">Session id.</param>
        internal Session(int sessionId)
        {
            _sessionId = sessionId;
            _sessionEventAgent = new SessionEventAgent();
            // Stamping at construction makes IdleTimeSpan measure from creation until the first
            // GetSession lookup.
            Touch();
        }

        #endregion

        #region Internal properties

        /// <summary>Gets event listener.</summary>
        internal SessionEventAgent EventListener
        {
            get { return _sessionEventAgent; }
        }

        /// <summary>Gets session id.</summary>
        internal int SessionId
        {
            get { return _sessionId; }
        }

        #endregion

        #region Internal methods

        /// <summary>Updates session time stamp.</summary>
        internal void Touch()
        {
            _lastAccessed = ConsistentClock.Now;
        }

        /// <summary>Gets amount of time session was idle.</summary>
        /// <returns>Timespan object.</returns>
        internal TimeSpan IdleTimeSpan()
        {
            // Uses the same ConsistentClock as Touch, so a ClockSynchronizer adjustment applied
            // between the two calls shifts the result by that amount.
            return ConsistentClock.Now.Subtract(_lastAccessed);
        }

        #endregion

        public int DisplayEveryNthBscanFrameDuringOptimization { get { return _displayEveryNthBscanFrameDuringOptimization; } set { _displayEveryNthBscanFrameDuringOptimization = value; } }

        #region IDisposable implementation

        /// <summary>Disposes object.</summary>
        public void Dispose()
        {
            // Dispose session event agent
            if (_sessionEventAgent != null)
            {
                _sessionEventAgent.Dispose();
            }
        }

        #endregion
    }
}
