using System;
using System.ServiceModel;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IDiagnosticService
    {
        [OperationContract]
        DateTime Now();

        /// <summary>
        /// Takes the client's clock reading, so the service can compare it with its own time.
        /// </summary>
        [OperationContract]
        int Ping(DateTime clientTime);

        [OperationContract]
        int Echo(int value);

        [OperationContract]
        void SynchronizeClock(string clientAddress);

        [OperationContract]
        int Delay(int milliseconds);

        /// <summary>
        /// Takes the name of the client process, which the service side is given to watch.
        /// </summary>
        [OperationContract]
        void StartWatchdog(string clientProcessName);

        /// <summary>
        /// This should be the final method called before quitting the OCT app proper.
        /// </summary>
        [OperationContract]
        void StopOrphanedService();
    }
}
