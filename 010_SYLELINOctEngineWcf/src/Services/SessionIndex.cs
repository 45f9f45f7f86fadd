/*
 * Keeps the process-wide map from integer session id to Session, created lazily as a singleton.
 * CreateSession, GetSession and CloseSession take the shared _syncRoot lock around the dictionary,
 * and the same lock also guards singleton creation. Shutdown closes every session under that lock
 * and then shuts the host down. CloseSession re-enters the lock on the same thread, which Monitor
 * locks allow.
 */
using System.Collections.Generic;
using System.Linq;
using SYLELIN.OctEngine.Wcf.Services.Host;

namespace SYLELIN.OctEngine.Wcf.Services
{
    /// <summary>Session index class.</summary>
    internal class SessionIndex
    {
        #region Private fields

        private readonly Dictionary<int, Session> _sessionIndex = new Dictionary<int, Session>();
        private static volatile SessionIndex _singletonInstance;
        private static readonly object _syncRoot = new object();

        #endregion

        #region Public methods

        /// <summary>Returns session.</summary>
        /// <param name="sessionId">Session id.</param>
        /// <returns>Session object.</returns>
        public Session GetSession(int sessionId)
        {
            // An unknown id throws from the dictionary indexer; this read takes the shared lock.
            Session session;
            lock (_syncRoot)
            {
                session = _sessionIndex[sessionId];
                // Every lookup counts as use, so a session looked up often keeps a small idle
                // time.
                session.Touch();
            }
            return session;
        }

        /// <summary>Creates new session.</summary>
        /// <returns>The session object.</returns>
        public Session CreateSession()
        {
            int sessionId;
            Session session;
            lock (_syncRoot)
            {
                // Starting at Count and stepping up finds a free id: with ids 0, 1 and 2, closing
                // 1 leaves Count at 2, id 2 is taken, so the new session gets 3.
                sessionId = _sessionIndex.Count;
                while (_sessionIndex.ContainsKey(sessionId))
                {
                    sessionId++;
                }
                session = new Session(sessionId);
                _sessionIndex.Add(sessionId, session);
                // Reporting inside the lock means the count passed matches the dictionary right
                // after the add.
                Helpers.ReportStatusConnection(sessionId, "Open");
                Helpers.ReportConnectionCount(_sessionIndex.Count);
            }
            return session;
        }

        /// <summary>Removes session from index and all instances associated with this session.</summary>
        /// <param name="sessionId">Session to close.</param>
        public void CloseSession(int sessionId)
        {
            Session session;
            lock (_syncRoot)
            {
                session = _sessionIndex[sessionId];
                if (session != null)
                {
                    _sessionIndex.Remove(sessionId);
                    session.Dispose();
                }
            }
            Helpers.ReportStatusConnection(sessionId, "Close");
            Helpers.ReportConnectionCount(_sessionIndex.Count);

        }

        /// <summary>Shuts down OCT Engine host by closing all sessions.</summary>
        public void Shutdown()
        {
            lock (_syncRoot)
            {
                // Keys are copied to a list first because CloseSession removes entries, and
                // removing from a dictionary while enumerating its Keys throws.
                List<int> sessionIds = _sessionIndex.Keys.ToList();
                foreach (int sessionId in sessionIds)
                {
                    CloseSession(sessionId);
                }

                OctEngineHost.Shutdown(false);
            }
        }

        /// <summary>Gets singleton instance.</summary>
        public static SessionIndex Instance
        {
            get
            {
                // The volatile field lets this unlocked check see a fully constructed instance,
                // and the second check inside the lock stops two threads from both creating one.
                if (_singletonInstance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_singletonInstance == null)
                        {
                            _singletonInstance = new SessionIndex();
                        }
                    }
                }
                return _singletonInstance;
            }
        }

        #endregion
    }
}
