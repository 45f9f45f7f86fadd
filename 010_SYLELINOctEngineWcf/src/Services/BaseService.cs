using System;
using System.Diagnostics;
using System.ServiceModel;
using ApplicationStatus = SYLELIN.OctEngine.Wcf.Utility.ApplicationStatus;
using StatusReport = SYLELIN.OctEngine.Wcf.Utility.StatusReport;
using SYLELIN.OctEngine.Wcf.Services.Utility;
using SYLELIN.OctEngine.Core;

namespace SYLELIN.OctEngine.Wcf.Services
{
    /// <summary>
    /// Base for services; wraps each operation with timing, logging and fault conversion.
    /// </summary>
    public abstract class BaseService
    {
        protected delegate void ServiceOperation();

        protected delegate T ServiceOperation<T>();

        internal const bool DEFAULT_USE_LOCK = false;

        internal const bool DEFAULT_TRAP_ERRORS = true;

        private string _serviceName;

        internal BaseService(string serviceName)
        {
            _serviceName = serviceName;
        }

        protected void ExecuteOperation(ServiceOperation serviceOperation, string methodName)
        {
            ExecuteOperation(serviceOperation, methodName, DEFAULT_TRAP_ERRORS);
        }

        protected void ExecuteOperation(ServiceOperation serviceOperation, string methodName, bool trapErrors)
        {
            // Lets the void overloads share the generic path, with true as a dummy result.
            ServiceOperation<bool> wrapper = delegate()
            {
                serviceOperation();
                return true;
            };

            ExecuteOperation<bool>(wrapper, methodName, trapErrors);
        }

        protected T ExecuteOperation<T>(ServiceOperation<T> serviceOperation, string methodName)
        {
            return ExecuteOperation<T>(serviceOperation, methodName, DEFAULT_TRAP_ERRORS);
        }

        protected T ExecuteOperation<T>(ServiceOperation<T> serviceOperation, string methodName, bool trapErrors)
        {
            long startTicks = ConsistentClock.Ticks;
            const string ServicePrefix = "ExecuteService:";
            T result;

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Without trapping, exceptions escape raw and no timing or log entry is written.
            if (!trapErrors)
            {
                result = serviceOperation();
            }
            else
            {
                try
                {
                    result = serviceOperation();
                }
                catch (Exception ex)
                {
                    ExceptionDetail detail = new ExceptionDetail(ex);
                    ApplicationStatus.ReportException(ex,
                        ServicePrefix + _serviceName + "." + methodName);

                    // Wrapped as a typed fault so the client receives the detail instead of a
                    // faulted channel; the timing log below is skipped on this path.
                    throw new FaultException<ExceptionDetail>(detail, ex.Message);
                }
            }

            stopwatch.Stop();

            ApplicationStatus.ReportDebugData("WCF", "Service Call", methodName, stopwatch.ElapsedMilliseconds);

            StatusReport statusReport = ApplicationStatus.OpenStatusReport("operationLog");
            statusReport.Report("serviceName", _serviceName);
            statusReport.Report("operationName", methodName);
            statusReport.Report("duration", stopwatch.ElapsedMilliseconds);
            statusReport.Submit();

            return result;
        }

    }
}
