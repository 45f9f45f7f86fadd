/*
 * Holds one column of a status log: its labels, numeric flag, optional default value, and running
 * statistics built from reported values. ReportStatusValue adds each numeric value into Total,
 * Maximum and Minimum, and Reset returns those to their starting state.
 */
using System;
using System.Globalization;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    internal class StatusField
    {
        private readonly StatusLog _statusLog;

        internal StatusField(StatusLog statusLog, string name, string heading, string units, bool isNumeric, bool isDefault, object defaultValue)
        {
            // Maximum starts at double.MinValue and Minimum at double.MaxValue so the first
            // reported value replaces both; until then the two hold these extremes, not real data.
            Maximum = double.MinValue;
            Minimum = double.MaxValue;
            Heading = heading;
            Units = units;
            Name = name;
            IsDefault = isDefault;
            IsNumeric = isNumeric;
            if (defaultValue != null)
            {
                // A numeric field stores its default as a double converted with invariant culture,
                // any other field stores it as text, and a null default leaves DefaultValue null.
                if (IsNumeric) DefaultValue = Convert.ToDouble(defaultValue, CultureInfo.InvariantCulture);
                else DefaultValue = defaultValue.ToString();
            }

            _statusLog = statusLog;
            Reset();
        }

        internal StatusField(StatusLog statusLog, string name, string heading, string units, bool isNumeric, bool isDefault)
        {
            Maximum = double.MinValue;
            Minimum = double.MaxValue;
            Heading = heading;
            Units = units;
            Name = name;
            IsDefault = isDefault;
            IsNumeric = isNumeric;
            _statusLog = statusLog;
            Reset();
        }

        /// <summary>
        /// Not set by either constructor, so it stays 0 until assigned.
        /// </summary>
        public int DecimalPlaces { get; set; }

        public string Heading { get; set; }

        public string Units { get; set; }

        public string Name { get; set; }

        public bool IsNumeric { get; set; }

        public bool IsDefault { get; set; }

        public object DefaultValue { get; set; }

        public double Maximum { get; set; }

        public double Minimum { get; set; }

        public double Total { get; set; }

        /// <summary>
        /// Non-numeric fields ignore reported values; for a numeric field, reporting 3 and then 7
        /// gives Total 10, Maximum 7 and Minimum 3. A value that cannot be converted to double
        /// makes Convert throw.
        /// </summary>
        public void ReportStatusValue<T>(T value) where T : IComparable
        {
            if (!IsNumeric) return;
            double val = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            try
            {
                Total += val;
            }
            catch (OverflowException)
            {
                Total = 0;
            }
            if (Maximum < val) Maximum = val;
            if (Minimum > val) Minimum = val;
        }

        /// <summary>
        /// Puts the statistics back to their starting state, so the next reported value becomes
        /// both the new Maximum and Minimum.
        /// </summary>
        public void Reset()
        {
            Maximum = double.MinValue;
            Minimum = double.MaxValue;
            Total = 0;
        }
    }
}
