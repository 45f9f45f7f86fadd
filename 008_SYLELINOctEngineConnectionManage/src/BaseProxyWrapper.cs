#pragma warning disable 1591
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;

using System.Collections.Generic;
using System.Linq;

using SYLELIN.OctEngine.Wcf;
using SYLELIN.OctEngine.Wcf.Services.Utility;
using SYLELIN.OctEngine.Wcf.Utility;
using SYLELIN.OctEngine.Wcf.Utility.CustomChannelFactory;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Base for typed service proxies; keeps a pool of channels that completed a call so the next
    /// call can reuse one instead of opening a new channel.
    /// </summary>
    internal abstract class BaseProxyWrapper<C> : IDisposable
    {
        /// <summary>
        /// Default 'UseLock' value used in CallService methods.
        /// </summary>
        internal const bool DEFAULT_USE_LOCK = false;

        BindingCode _bindingCode;
        string _serviceInterfaceName;

        /// <summary>
        /// 10000 minutes is 600000 seconds, used as the per-call timeout when a caller gives none.
        /// </summary>
        int _defaultOperationTimeoutSeconds = (int)TimeSpan.FromMinutes(10000).TotalSeconds;
        internal int DefaultOperationTimeoutSeconds
        {
            get { return _defaultOperationTimeoutSeconds; }
            set { _defaultOperationTimeoutSeconds = value; }
        }

        internal delegate void RemoteServiceCallDelegate();
        internal delegate T RemoteServiceCallDelegate<T>();

        /// <summary>
        /// Endpoint configuration name, built as the binding code prefix, an underscore, then the
        /// service interface name.
        /// </summary>
        protected string BindingName { get { return _bindingCode.ToPrefix() + "_" + _serviceInterfaceName; } }

        List<ProxyStorage> _proxyObjectPool = new List<ProxyStorage>();

        /// <summary>
        /// True when the endpoint's binding streams (the large data service); its channels carry one call each.
        /// </summary>
        bool _isStreamed;

        internal BaseProxyWrapper(BindingCode bindingCode, string serviceInterfaceName)
        {
            _bindingCode = bindingCode;
            _serviceInterfaceName = serviceInterfaceName;
        }

        #region Connection Creation
        /// <summary>
        /// If overridden, this method will return an appropriate context that should be associated with any connection to the server.
        /// </summary>
        /// <returns>The context for any connections created.</returns>
        protected virtual InstanceContext GetInstanceContext()
        {
            return null;
        }
        #endregion
        protected C CheckConnection()
        {
            IChannel connectionChannel = null;

            // Taking a channel from the pool runs under the pool lock, so two callers never receive the same pooled
            // channel; a new channel is made and opened outside it, so that slow opens (every call of a streamed
            // binding opens one) do not queue all other calls.
            lock (_proxyObjectPool)
            {
                // Expired channels are aborted first so they are never picked up for reuse.
                PurgeProxies(true);
                if (_proxyObjectPool.Count > 0)
                {
                    ProxyStorage connectionProxyStorage = _proxyObjectPool.First();
                    // The channel is removed from the pool while in use; CallService puts it back
                    // only after a successful call.
                    _proxyObjectPool.Remove(connectionProxyStorage);
                    connectionChannel = connectionProxyStorage.Proxy;
                }
            }

            // A pooled channel that is no longer open is replaced by a fresh one rather
            // than reopened.
            if (connectionChannel == null || connectionChannel.State != CommunicationState.Opened)
                connectionChannel = (IChannel)ResetConnection(BindingName);

            if (connectionChannel.State == CommunicationState.Created)
                connectionChannel.Open();

            // Spins without sleeping until the channel leaves the Opening state.
            do
            {
            } while (connectionChannel.State == CommunicationState.Opening);

            // Any state other than Opened here, for example Faulted or Closed, is reported as
            // a CommunicationException.
            if (connectionChannel.State != CommunicationState.Opened)
                throw new CommunicationException("Unable to open client side proxy.");

            return (C)connectionChannel;
        }
        /// <summary>
        /// Picks a duplex factory when a subclass supplies an instance context for callbacks,
        /// otherwise a plain channel factory; both read the endpoint from the client config file.
        /// </summary>
        C ResetConnection(string bindingName)
        {
            InstanceContext context = GetInstanceContext();
            if (context == null)
            {
                return CreateChannel(new CustomChannelFactory<C>(bindingName, Properties.Resources.ClientConfigFilePath));
            }
            return CreateChannel(new CustomDuplexChannelFactory<C>(context, bindingName, Properties.Resources.ClientConfigFilePath));
        }

        /// <summary>
        /// Closing a factory disposes the channels it made, so the factory stays open while its channel is in use and
        /// is closed when the channel closes (or is aborted).
        /// </summary>
        C CreateChannel(ChannelFactory<C> factory)
        {
            ConnectionOrientedTransportBindingElement transport = factory.Endpoint.Binding.CreateBindingElements().Find<ConnectionOrientedTransportBindingElement>();
            _isStreamed = transport != null && transport.TransferMode != TransferMode.Buffered;
            C channel = factory.CreateChannel();
            ((ICommunicationObject)channel).Closed += (sender, e) => factory.Abort();
            return channel;
        }

        /// <summary>
        /// Closes down the proxy - if purgeOnlyExpiredProxies is true only closed down proxies that have
        /// been marked as expired will be purged.
        /// </summary>
        internal void PurgeProxies(bool purgeOnlyExpiredProxies)
        {
            lock (_proxyObjectPool)
            {
                List<ProxyStorage> proxyStorageToPurge = new List<ProxyStorage>();
                foreach (var proxyStorage in _proxyObjectPool)
                {
                    // With purgeOnlyExpiredProxies false every pooled channel is purged.
                    if (proxyStorage.IsExpired || !purgeOnlyExpiredProxies)
                        proxyStorageToPurge.Add(proxyStorage);
                }

                // Removal happens in a second loop because the pool cannot be modified while it is
                // being enumerated.
                foreach (var proxyStorage in proxyStorageToPurge)
                {
                    try
                    {
                        _proxyObjectPool.Remove(proxyStorage);
                        ICommunicationObject proxy = proxyStorage.Proxy;
                        // Abort rather than Close, so a faulted or unreachable channel does not
                        // block or throw here.
                        proxy.Abort();
                    }
                    catch (Exception)
                    {
                        // Ignore errors when purging as the error means most likely the proxy is no longer
                        // connected.
                    }
                }

                proxyStorageToPurge.Clear();
            }
        }

        /// <summary>
        /// Called by the Dispose method to allow all proxied free up its resources.
        /// </summary>
        protected virtual void OnDispose()
        {
        }

        /// <summary>
        /// Call a WCF Endpoint.
        /// </summary>
        /// <param name="connection">The Endpoint to connect to.</param>
        /// <param name="serviceOperation">A delegate that will be performed when the WCF service call is made.</param>
        /// <param name="methodName">The name to be displayed in the console debug window.</param>
        protected void CallService(C connection, RemoteServiceCallDelegate serviceOperation, string methodName)
        {
            CallService(connection, serviceOperation, methodName, false);
        }

        /// <summary>
        /// Call a WCF Endpoint.
        /// </summary>
        /// <param name="connection">The Endpoint to connect to.</param>
        /// <param name="serviceOperation">A delegate that will be performed when the WCF service call is made.</param>
        /// <param name="methodName">The name to be displayed in the console debug window.</param>
        /// <param name="useLock">Locks the duration of the call.</param>
        protected void CallService(C connection, RemoteServiceCallDelegate serviceOperation, string methodName, bool useLock)
        {
            RemoteServiceCallDelegate<bool> serviceOperationWrapper = new RemoteServiceCallDelegate<bool>(delegate()
            {
                serviceOperation.Invoke();
                return true;
            });
            this.CallService<bool>(connection, serviceOperationWrapper, methodName, this.DefaultOperationTimeoutSeconds, useLock);
        }

        /// <summary>
        /// Call a WCF Endpoint.
        /// </summary>
        /// <typeparam name="T">The return type</typeparam>
        /// <param name="connection">The Endpoint to connect to.</param>
        /// <param name="serviceOperation">A delegate that will be performed when the WCF service call is made.</param>
        /// <param name="methodName">The name to be displayed in the console debug window.</param>
        protected T CallService<T>(C connection, RemoteServiceCallDelegate<T> serviceOperation, string methodName)
        {
            return this.CallService<T>(connection, serviceOperation, methodName, this.DefaultOperationTimeoutSeconds, false);
        }

        /// <summary>
        /// Call a WCF Endpoint.
        /// </summary>
        /// <param name="connection">The Endpoint to connect to.</param>
        /// <param name="serviceOperation">A delegate that will be performed when the WCF service call is made.</param>
        /// <param name="methodName">The name to be displayed in the console debug window.</param>
        /// <param name="operationTimeoutSeconds">The time in seconds for an operation to complete before a timeout.</param>
        protected void CallService(C connection, RemoteServiceCallDelegate serviceOperation, string methodName, int operationTimeoutSeconds)
        {
            CallService(connection, serviceOperation, methodName, operationTimeoutSeconds, false);
        }

        /// <summary>
        /// Call a WCF Endpoint.
        /// </summary>
        /// <param name="connection">The Endpoint to connect to.</param>
        /// <param name="serviceOperation">A delegate that will be performed when the WCF service call is made.</param>
        /// <param name="methodName">The name to be displayed in the console debug window.</param>
        /// <param name="operationTimeoutSeconds">The time in seconds for an operation to complete before a timeout.</param>
        /// <param name="useLock">Locks the duration of the call.</param>
        protected void CallService(C connection, RemoteServiceCallDelegate serviceOperation, string methodName, int operationTimeoutSeconds, bool useLock)
        {
            RemoteServiceCallDelegate<bool> serviceOperationWrapper = new RemoteServiceCallDelegate<bool>(delegate()
            {
                serviceOperation.Invoke();
                return true;
            });
            this.CallService<bool>(connection, serviceOperationWrapper, methodName, operationTimeoutSeconds, useLock);
        }

        /// <summary>
        /// Call a WCF Endpoint.
        /// </summary>
        /// <typeparam name="T">The return type</typeparam>
        /// <param name="connection">The Endpoint to connect to.</param>
        /// <param name="serviceOperation">A delegate that will be performed when the WCF service call is made.</param>
        /// <param name="methodName">The name to be displayed in the console debug window.</param>
        /// <param name="operationTimeoutSeconds">The time in seconds for an operation to complete before a timeout.</param>
        protected T CallService<T>(C connection, RemoteServiceCallDelegate<T> serviceOperation, string methodName, int operationTimeoutSeconds)
        {
            return this.CallService<T>(connection, serviceOperation, methodName, operationTimeoutSeconds, false);
        }

        /// <summary>
        /// Call a WCF Endpoint.
        /// </summary>
        /// <typeparam name="T">The return type</typeparam>
        /// <param name="connection">The Endpoint to connect to.</param>
        /// <param name="serviceOperation">A delegate that will be performed when the WCF service call is made.</param>
        /// <param name="methodName">The name to be displayed in the console debug window.</param>
        /// <param name="operationTimeoutSeconds">The time in seconds for an operation to complete before a timeout.</param>
        /// <param name="useLock">Locks the duration of the call.</param>
        protected T CallService<T>(C connection, RemoteServiceCallDelegate<T> serviceOperation, string methodName, int operationTimeoutSeconds, bool useLock)
        {
            // The tick count is read but not used below; timing comes from the stopwatch.
            long start = ConsistentClock.Ticks;

            T returnValue;
            Stopwatch clientLatencyWatch = new Stopwatch();
            clientLatencyWatch.Start();
            
            IContextChannel service = (IContextChannel) connection;

            // The timeout is set on the channel itself, so it also stays on the channel when it is
            // reused from the pool.
            service.OperationTimeout =  new TimeSpan(0,0,operationTimeoutSeconds);

            // StartRemoteCall and CompleteRemoteCall are always paired, on both the success and
            // failure paths.
            CallbackThreadManager.Instance.StartRemoteCall();
            try
            {
                returnValue = serviceOperation.Invoke();
            }
            catch (Exception)
            {
                CallbackThreadManager.Instance.CompleteRemoteCall();
                // A channel whose call threw is not returned to the pool, so a faulted channel is
                // never reused.
                throw;
            }
            CallbackThreadManager.Instance.CompleteRemoteCall();

            // Only after a successful call does the channel go back to the pool for the next
            // CheckConnection. A streamed reply keeps its channel until the stream is read (and under
            // Mono that channel cannot carry another request), so it is closed with the stream instead.
            // A channel of a streamed binding is not reused either (Mono cannot send a second request on it).
            System.IO.Stream stream = returnValue as System.IO.Stream;
            if (stream != null)
                returnValue = (T)(object)new ChannelStream(stream, (IChannel)connection);
            else if (_isStreamed)
                ChannelStream.CloseChannel((IChannel)connection);
            else
                lock (_proxyObjectPool)
                    _proxyObjectPool.Add(new ProxyStorage((IChannel)connection));

            clientLatencyWatch.Stop();

            // Reports the method name, the client-side latency in milliseconds and the returned
            // value.
            ApplicationStatus.ReportDebugData("WCF", "Service Call", methodName, clientLatencyWatch.ElapsedMilliseconds, returnValue);

            return returnValue;
        }
        #region IDisposable Members

        /// <summary>
        /// OnDispose runs before the pooled channels are aborted, so subclasses can still use the
        /// pool while freeing their resources.
        /// </summary>
        public void Dispose()
        {
            this.OnDispose();
            lock (_proxyObjectPool)
            {
                foreach (var proxyStorage in _proxyObjectPool)
                {
                    try
                    {
                        var proxy = proxyStorage.Proxy;

                        proxy.Abort();
                    }
                    catch (Exception)
                    {
                        //Most likely client already gone.
                    }
                }
                _proxyObjectPool.Clear();
            }
        }
        #endregion
    }
}
#pragma warning restore 1591
