/*
 * Ties a configured status display to one field of one StatusLog and the AggregateCode to show for
 * it. Labels and units are fixed at construction, while the log and field names are read through
 * from the live objects, and the value is recomputed from the log on every GetAggregateValue call.
 */
using SYLELIN.OctEngine.Wcf.Utility.Service;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    internal class StatusDisplay
    {
        private readonly StatusLog _statusLog;
        private readonly StatusField _statusField;

        public StatusDisplay(StatusLog statusLog, StatusField statusField, string name, string group, string heading, string description, AggregateCode aggregateCode, string units)
        {
            Name = name;
            AggregateCode = aggregateCode;
            Heading = heading;
            Description = description;
            Group = group;
            Units = units;

            _statusLog = statusLog;
            _statusField = statusField;
        }

        public AggregateCode AggregateCode { get; set; }

        public string Name { get; set; }

        public string Heading { get; set; }

        public string Description { get; set; }

        public string Group { get; set; }

        public string Units { get; set; }

        public string LogFieldName { get { return _statusField.Name; } }

        public string LogFieldHeading { get { return _statusField.Heading; } }

        public string LogName { get { return _statusLog.Name; } }

        public StatusField StatusField { get { return _statusField; } }

        /// <summary>
        /// Asks the owning log for the field's aggregate each time, so the result reflects reports
        /// received up to this call.
        /// </summary>
        public string GetAggregateValue()
        {
            return _statusLog.GetAggregateValue(_statusField.Name, AggregateCode);
        }
    }
}
