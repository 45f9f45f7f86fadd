/*
 * WCF service contract for reading status aggregates, log rows and log layouts by log, field,
 * group or display name, where some operations are overloads sharing one C# method name.
 */
using System.Collections.ObjectModel;
using System.ServiceModel;

namespace SYLELIN.OctEngine.Wcf.Utility.Service
{
    /// <summary>
    /// Read access to the status logs and aggregates kept by the StatusManager of a process.
    /// </summary>
    [ServiceContract]
    public interface IStatusService
    {
        [OperationContract]
        Collection<StatusAggregateData> GetStatusAggregates(string groupName);

        [OperationContract]
        Collection<StatusAggregateData> GetStatusDisplayGroup(string logName, string statusFieldName);

        /// <summary>
        /// WCF needs unique operation names within a contract, so one member of each overload pair
        /// gets an explicit Name; the lastRow variant is exposed as GetLogRowDataSince.
        /// </summary>
        [OperationContract(Name = "GetLogRowDataSince")]
        Collection<StatusReportRowData> GetLogRowData(string logName, int lastRow);

        [OperationContract]
        Collection<StatusReportRowData> GetLogRowData(string logName);

        [OperationContract]
        LogLayoutData GetLogLayout(string logName);

        [OperationContract(Name = "GetStatusAggregateOfField")]
        StatusAggregateData GetStatusAggregate(string logName, string statusFieldName, AggregateCode aggregateCode);

        [OperationContract]
        StatusAggregateData GetStatusAggregate(string displayName);
    }
}
