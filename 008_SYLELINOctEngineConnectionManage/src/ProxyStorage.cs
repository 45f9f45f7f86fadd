/*
 * Holds a channel together with the time it was last used, so a caller can tell whether it has
 * gone unused for more than 60 seconds. The clock starts at construction, UseNow restarts it, and
 * IsExpired compares the elapsed time against that limit.
 */
using System;
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using System.ServiceModel.Channels;

namespace SYLELIN.OctEngine.ConnectionManager
{
    class ProxyStorage
    {
        private IChannel _proxy;
        private  long _expireMilliseconds = 60000; //if proxy not called in 60 seconds then expire it
        private DateTime _lastUsedTime = DateTime.Now;

        public ProxyStorage(IChannel proxy)
        {
            _proxy = proxy;
        }

        public IChannel Proxy
        {
            get { return _proxy; }
        }

        public bool IsExpired
        {
            get
            {
                var delta = DateTime.Now.Subtract(_lastUsedTime);
                // The comparison is strict: at exactly 60000 ms the proxy still counts as current,
                // and at 60001 ms it is expired.
                return (delta.TotalMilliseconds > _expireMilliseconds);
            }
        }

        public void UseNow()
        {
            _lastUsedTime = DateTime.Now;
        }
    }
}
