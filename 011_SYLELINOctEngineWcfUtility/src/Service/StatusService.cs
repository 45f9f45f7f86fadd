/*
 * Exposes status data held by the StatusManager singleton as transfer objects: aggregate values,
 * log rows and log layouts. Each method looks up a log, field or display by name and returns an
 * empty collection or null when the lookup fails. An aggregate is built one of two ways: copied
 * from a configured StatusDisplay, or assembled from a log, a field and an AggregateCode. Row
 * reads copy a log's reports while holding a lock on that log, then format the copy outside the
 * lock.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SYLELIN.OctEngine.Wcf.Utility.Service
{
	public class StatusService : IStatusService
	{
		#region IStatusService Member Methods

		#region Status Aggregates

        /// <summary>
        /// Builds one aggregate per display in the group, in the order GetStatusDisplays yields
        /// them.
        /// </summary>
        public Collection<StatusAggregateData> GetStatusAggregates(string groupName)
		{
            var aggregates = new Collection<StatusAggregateData>();
			var statusDisplays = StatusManager.Instance.GetStatusDisplays(groupName);
			foreach (var statusDisplay in statusDisplays)
			{
			    aggregates.Add(GetStatusAggregate(statusDisplay));
			}
		    return aggregates;
		}

		public Collection<StatusAggregateData> GetStatusDisplayGroup(string logName, string statusFieldName)
		{
            var result = new Collection<StatusAggregateData>();

			StatusLog statusLog = StatusManager.Instance.GetStatusLog(logName);
			if (statusLog == null) return result;

			StatusField statusField = statusLog.GetStatusField(statusFieldName);
			if (statusField == null) return result;

			// Numeric fields get every AggregateCode. Non-numeric fields only get codes whose
			// IsRequireNumeric is false. Each kept code goes through the three-argument
			// GetStatusAggregate, which looks up the log and field again.
			foreach (AggregateCode aggregateCode in Enum.GetValues(typeof(AggregateCode)))
			{
				if (statusField.IsNumeric || aggregateCode.IsRequireNumeric() == false)
				{
					result.Add(GetStatusAggregate(logName, statusFieldName, aggregateCode));
				}
			}

			return result;
		}

		#endregion

		#region Status Logs

		/// <summary>
		/// Only reports whose ReportId is greater than lastRow are returned, so a caller can pass
		/// the highest id it already holds. For example, lastRow 5 with ids 4, 5, 6 and 7 returns
		/// rows for 6 and 7.
		/// </summary>
		public Collection<StatusReportRowData> GetLogRowData(string logName, int lastRow)
		{
			Collection<StatusReportRowData> result = new Collection<StatusReportRowData>();

			StatusLog statusLog = StatusManager.Instance.GetStatusLog(logName);
			if (statusLog == null) return result;

		    System.Collections.Generic.List<StatusReport> statusReports;
            // The report values are copied while the log is locked, so the formatting loop below
            // walks a snapshot rather than the live dictionary.
            lock (statusLog)
            {
                statusReports = statusLog.StatusReports.Values.ToList();
            }

			foreach (StatusReport statusReport in statusReports)
			{
				if (statusReport.ReportId > lastRow)
				{
					var rowData = new StatusReportRowData(statusReport);
					foreach (StatusField statusField in statusLog.StatusFields)
					{
						// Values are added in StatusFields order, which is the same order
						// GetLogLayout uses for FieldHeadings, so columns line up with headings.
						rowData.FieldValues.Add(statusReport.GetFormattedFieldValue(statusField.Name, statusField.DecimalPlaces));
					}

					result.Add(rowData);
				}
			}
			return result;
		}

		public LogLayoutData GetLogLayout(string logName)
		{
			StatusLog statusLog = StatusManager.Instance.GetStatusLog(logName);
			if (statusLog == null) return null;

			var layoutData = new LogLayoutData();

			layoutData.Name = statusLog.Name;
			layoutData.Heading = statusLog.Name;
            
            lock (statusLog)
		    {
				// Break out status log field info
				foreach (StatusField statusField in statusLog.StatusFields)
				{
					// The three lists are filled in one loop, so index i in each list describes
					// the same field.
					layoutData.FieldHeadings.Add(statusField.Heading);
					layoutData.FieldUnits.Add(statusField.Units);
					layoutData.FieldIsNumeric.Add(statusField.IsNumeric);
				}
		    }

		    return layoutData;
		}

		#endregion

        #region Status Aggregate

        /// <summary>
        /// Returns null rather than an empty object when either the log or the field is not found.
        /// </summary>
        public StatusAggregateData GetStatusAggregate(string logName, string statusFieldName, AggregateCode aggregateCode)
        {
            StatusLog statusLog = StatusManager.Instance.GetStatusLog(logName);
            if (statusLog == null) return null;

            StatusField statusField = statusLog.GetStatusField(statusFieldName);
            if (statusField == null) return null;

            var result = new StatusAggregateData();

            result.AggregateCode = aggregateCode;

            string aggregateCodeName = aggregateCode.GetDescriptionAttribute();
            // Falls back to the enum member name when the code has no description.
            if (aggregateCodeName.Length == 0) aggregateCodeName = aggregateCode.ToString();

            result.Name = aggregateCodeName;
            result.Description = statusField.Name + " " + aggregateCodeName;

            string units = aggregateCode.GetUnitsAttribute();
            // A units attribute of "infer" takes the field's own units; for example, such a code
            // on a field measured in "ms" reports "ms".
            if (units == "infer") units = statusField.Units;
            result.Units = units;
            result.Value = statusLog.GetAggregateValue(statusFieldName, aggregateCode);

            result.LogName = logName;
            result.LogFieldName = statusFieldName;
            result.LogFieldHeading = statusField.Heading;
            // The group comes from the field name: field "Latency" gives "Latency_Aggregate".
            result.Group = statusFieldName + "_Aggregate";
            result.Heading = aggregateCodeName;
            return result;
        }

        public StatusAggregateData GetStatusAggregate(string displayName)
        {
            StatusDisplay statusDisplay = StatusManager.Instance.GetStatusDisplay(displayName);
            if (statusDisplay == null) return null;

            return GetStatusAggregate(statusDisplay);
        }

        /// <summary>
        /// Copies the display's metadata and takes the value from the display itself. Unlike the
        /// three-argument overload, Group is left unset.
        /// </summary>
        private static StatusAggregateData GetStatusAggregate(StatusDisplay statusDisplay)
        {
            var aggregateData = new StatusAggregateData();
            aggregateData.AggregateCode = statusDisplay.AggregateCode;
            aggregateData.Name = statusDisplay.Name;
            aggregateData.Heading = statusDisplay.Heading;
            aggregateData.Description = statusDisplay.Description;
            aggregateData.Units = statusDisplay.Units;
            aggregateData.LogName = statusDisplay.LogName;
            aggregateData.LogFieldHeading = statusDisplay.LogFieldHeading;
            aggregateData.LogFieldName = statusDisplay.LogFieldName;
            aggregateData.Value = statusDisplay.GetAggregateValue();

            return aggregateData;
        }

        #endregion

        public static Collection<string> GetGroups()
        {
            // Converts the manager's group names into a Collection via ToCollection.
            return StatusManager.Instance.GetGroups().ToCollection();
        }

        #endregion

        /// <summary>
        /// Passes lastRow 0, so every report with a ReportId above 0 is returned.
        /// </summary>
        public Collection<StatusReportRowData> GetLogRowData(string logName)
        {
            return GetLogRowData(logName, 0);
        }
    }
}
