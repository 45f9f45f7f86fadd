/*
 * Exposes the large data service contract locally through BaseProxyWrapper<ILargeDataService>. It
 * forwards opening and closing of a transfer stream, identified by dataId, through CheckConnection
 * and CallService.
 */
using System.Windows;
using System.Diagnostics;
using System.IO;

using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class LargeDataProxyWrapper : BaseProxyWrapper<ILargeDataService>, ILargeDataService
    {
        internal LargeDataProxyWrapper(BindingCode bindingCode) : base(bindingCode, "ILargeDataService") { }

        public void CloseTransferStream(int dataId)
        { 
            ILargeDataService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => client.CloseTransferStream(dataId);
            // This is the only call in these files that passes a fourth argument, 30, to
            // CallService. GetTransferStream uses the three-argument form.
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name, 30); 
        }


        public Stream GetTransferStream(int dataId)
        { 
            ILargeDataService client = CheckConnection();
            RemoteServiceCallDelegate<Stream> remoteServiceCall = () => client.GetTransferStream(dataId);
            // The Stream from the service is returned to the caller, and nothing in this method
            // disposes it.
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


    }
}
