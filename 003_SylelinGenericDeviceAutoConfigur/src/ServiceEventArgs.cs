/*
 * Event data that carries one DNS-SD service, exposed to handlers as IServiceInfo.
 */
namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System;

    public class ServiceEventArgs : EventArgs
    {
        public ServiceEventArgs(ServiceInfo service)
        {
            this.Service = service;
        }

        public IServiceInfo Service { get; private set; }
    }
}
