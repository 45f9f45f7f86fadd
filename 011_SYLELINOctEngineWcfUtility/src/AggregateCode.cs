using System.ComponentModel;
using SYLELIN.OctEngine.Wcf.Utility.Service;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    /// <summary>
    /// The calculation a status display applies to the values of a log field. Units "infer" take
    /// the field's own units; a negative DecimalPlaces takes the field's decimal places.
    /// </summary>
    public enum AggregateCode
    {
        [Description("None"), Units("infer"), DecimalPlaces(-1)]
        None,
        [Description("Total"), Units("infer"), DecimalPlaces(-1), RequireNumeric(true)]
        Total,
        [Description("Average"), Units("infer"), DecimalPlaces(-1), RequireNumeric(true)]
        Average,
        [Description("Maximum"), Units("infer"), DecimalPlaces(-1), RequireNumeric(true)]
        MaximumValue,
        [Description("Minimum"), Units("infer"), DecimalPlaces(-1), RequireNumeric(true)]
        MinimumValue,
        [Description("Count"), Units(""), DecimalPlaces(0)]
        Count,
        [Description("Last Frequency"), Units("Hz"), DecimalPlaces(2)]
        LastFrequencyPerSecond,
        [Description("Last Value"), Units("infer"), DecimalPlaces(-1)]
        LastValue,
        [Description("Mean Frequency"), Units("Hz"), DecimalPlaces(2)]
        MeanFrequencyPerSecond,
        [Description("Mean Interval"), Units("s"), DecimalPlaces(3)]
        MeanInterval,
        [Description("Window Size"), Units(""), DecimalPlaces(0)]
        WindowSize
    }
}
