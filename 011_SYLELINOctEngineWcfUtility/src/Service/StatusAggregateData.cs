/*
 * Data carrier for one aggregated status value, such as a field's total or average, together with
 * its labels, units and the log and field it came from. StatusService fills these from either a
 * configured StatusDisplay or a log field and aggregate code pair.
 */
namespace SYLELIN.OctEngine.Wcf.Utility.Service
{
    public class StatusAggregateData
    {
        internal StatusAggregateData()
        {
        }

        public string Heading { get; set; }

        public string Units { get; set; }

        public string Name { get; set; }

        public string LogName { get; set; }

        public string LogFieldName { get; set; }

        public string LogFieldHeading { get; set; }

        public string Description { get; set; }

        public string Value { get; set; }

        public AggregateCode AggregateCode { get; set; }

        public bool IsNumeric { get; set; }

        public string Group { get; set; }
    }
}
