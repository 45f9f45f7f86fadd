/*
 * A bindable WPF object that holds one status aggregate's descriptive fields and its current
 * value, each as a registered dependency property so that bound controls update when a value
 * changes. The constructor copies every field from a StatusAggregateData. After that, only
 * RefreshDisplay changes anything: it replaces Aggregate with the latest value that DisplayManager
 * fetched. UsageCount is maintained by DisplayManager and counts how many monitors share this
 * cached instance. Because the class derives from DependencyObject, an instance belongs to the
 * thread that creates it, and DisplayManager posts RefreshDisplay to the GUI thread.
 */
using System.Windows;
using SYLELIN.OctEngine.Wcf.Utility.Service;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    /// <summary>
    /// A dependency object to bind data to, consists of a name, value, units, and description. GUI controls bind on this value and are automatically updated by the DisplayManager class.
    /// </summary>
    public class StatusAggregate : DependencyObject
    {
        /// <summary>
        /// Identifies the Heading dependency property.
        /// </summary>
        public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register(
        "Heading", typeof(string), typeof(StatusAggregate), new PropertyMetadata(""));

        /// <summary>
        /// Gets or sets the Heading property. This dependency property indicates the heading of the status aggregate.
        /// </summary>
        public string Heading
        {
            // Reads and writes go through the dependency property system. The constructor's local
            // value replaces the empty-string default given at registration.
            get { return (string)GetValue(HeadingProperty); }
            set { SetValue(HeadingProperty, value); }
        }

        /// <summary>
        /// Identifies the Group dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupProperty = DependencyProperty.Register(
       "Group", typeof(string), typeof(StatusAggregate), new PropertyMetadata(""));

        /// <summary>
        /// Gets or sets the Group property. This dependency property indicates the group of the status aggregate.
        /// </summary>
        public string Group
        {
            // Copied from the data at construction and not refreshed afterwards; the same holds
            // for Units, Description, Name and the log references.
            get { return (string)GetValue(GroupProperty); }
            set { SetValue(GroupProperty, value); }
        }

        /// <summary>
        /// Identifies the Units dependency property.
        /// </summary>
        public static readonly DependencyProperty UnitsProperty = DependencyProperty.Register(
        "Units", typeof(string), typeof(StatusAggregate), new PropertyMetadata(""));

        /// <summary>
        /// Gets or sets the Units property. This dependency property indicates the units of the status aggregate.
        /// </summary>
        public string Units
        {
            get { return (string)GetValue(UnitsProperty); }
            set { SetValue(UnitsProperty, value); }
        }

        /// <summary>
        /// Identifies the Description dependency property.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
        "Description", typeof(string), typeof(StatusAggregate), new PropertyMetadata(""));

        /// <summary>
        /// Gets or sets the Description property. This dependency property indicates the description of the status aggregate.
        /// </summary>
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// Identifies the Name dependency property.
        /// </summary>
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register(
        "Name", typeof(string), typeof(StatusAggregate), new PropertyMetadata(""));

        /// <summary>
        /// Gets or sets the Name property. This dependency property indicates the name of the status aggregate.
        /// </summary>
        public string Name
        {
            // The value here is the key DisplayManager uses in its dictionaries, so two data
            // entries with the same Name end up sharing one instance.
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// Identifies the Aggregate dependency property.
        /// </summary>
        public static readonly DependencyProperty AggregateProperty = DependencyProperty.Register(
        "Aggregate", typeof(string), typeof(StatusAggregate), new PropertyMetadata(""));

        /// <summary>
        /// Gets or sets the Aggregate property. This dependency property indicates the value of the status aggregate.
        /// </summary>
        public string Aggregate
        {
            // The only property changed after construction, through RefreshDisplay. Controls bound
            // to it are what show each cycle's new value.
            get { return (string)GetValue(AggregateProperty); }
            set { SetValue(AggregateProperty, value); }
        }

        /// <summary>
        /// Identifies the LogName dependency property.
        /// </summary>
        public static readonly DependencyProperty LogNameProperty = DependencyProperty.Register(
        "LogName", typeof(string), typeof(StatusAggregate), new PropertyMetadata(""));

        /// <summary>
        /// Gets or sets the LogName property. This dependency property references the log that this StatusAggregate's Aggregate is attached to.
        /// </summary>
        public string LogName
        {
            // Together with LogFieldName and AggregateCode, this names the query that locates the
            // value; DisplayManager keeps those parameters from the original data rather than
            // reading them back from this object.
            get { return (string)GetValue(LogNameProperty); }
            set { SetValue(LogNameProperty, value); }
        }

        /// <summary>
        /// Identifies the LogFieldName dependency property.
        /// </summary>
        public static readonly DependencyProperty LogFieldNameProperty = DependencyProperty.Register(
        "LogFieldName", typeof(string), typeof(StatusAggregate), new PropertyMetadata(""));

        /// <summary>
        /// Gets or sets the LogFieldName property. This dependency property references the Log field associated with this StatusAggregate's Aggregate.
        /// </summary>
        public string LogFieldName
        {
            get { return (string)GetValue(LogFieldNameProperty); }
            set { SetValue(LogFieldNameProperty, value); }
        }

        /// <summary>
        /// Identifies the LogFieldHeading dependency property.
        /// </summary>
        public static readonly DependencyProperty LogFieldHeadingProperty = DependencyProperty.Register(
        "LogFieldHeading", typeof(string), typeof(StatusAggregate), new PropertyMetadata(""));

        /// <summary>
        /// Gets or sets the LogFieldHeading property. This dependency property references the Log field's heading associated with this StatusAggregate's Aggregate.
        /// </summary>
        public string LogFieldHeading
        {
            get { return (string)GetValue(LogFieldHeadingProperty); }
            set { SetValue(LogFieldHeadingProperty, value); }
        }

        /// <summary>
        /// Identifies the IsNumeric dependency property.
        /// </summary>
        public static readonly DependencyProperty IsNumericProperty = DependencyProperty.Register(
        "IsNumeric", typeof(bool), typeof(StatusAggregate), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the IsNumeric property. This dependency property references a bool that indicates if this StatusAggregate's Aggregate is numeric.
        /// </summary>
        public bool IsNumeric
        {
            // Defaults to false at registration, but the constructor always overwrites it from the
            // data.
            get { return (bool)GetValue(IsNumericProperty); }
            set { SetValue(IsNumericProperty, value); }
        }

        /// <summary>
        /// Identifies the AggregateCode dependency property.
        /// </summary>
        public static readonly DependencyProperty AggregateCodeProperty = DependencyProperty.Register(
        "AggregateCode", typeof(AggregateCode), typeof(StatusAggregate), new PropertyMetadata(AggregateCode.LastValue));

        /// <summary>
        /// Gets or sets the AggregateCode property. This dependency property references the calculation used in aggregation.
        /// </summary>
        public AggregateCode AggregateCode
        {
            // Registration default is LastValue, which the constructor replaces with the data's
            // code.
            get { return (AggregateCode)GetValue(AggregateCodeProperty); }
            set { SetValue(AggregateCodeProperty, value); }
        }

        /// <summary>
        /// A plain property, so bindings are not notified when it changes.
        /// StartStatusAggregateMonitor raises it and StopStatusAggregateMonitor lowers it, and the
        /// shared entry is dropped once it reaches zero or below.
        /// </summary>
        internal int UsageCount { get; set; }

        public StatusAggregate(StatusAggregateData statusAggregateData)
        {
            // Starts at zero. DisplayManager raises it right after caching a new instance, so a
            // freshly monitored aggregate has a count of 1.
            this.UsageCount = 0;
            // Every dependency property is assigned here, so none keeps its registration default;
            // the Aggregate value taken from the data is what controls show before the first
            // refresh.
            this.AggregateCode = statusAggregateData.AggregateCode;
            this.Heading = statusAggregateData.Heading;
            this.Group = statusAggregateData.Group;
            this.Units = statusAggregateData.Units;
            this.Description = statusAggregateData.Description;
            this.Aggregate = statusAggregateData.Value;
            this.IsNumeric = statusAggregateData.IsNumeric;
            this.Name = statusAggregateData.Name;
            this.LogFieldName = statusAggregateData.LogFieldName;
            this.LogName = statusAggregateData.LogName;
            this.LogFieldHeading = statusAggregateData.LogFieldHeading;
        }

        internal void RefreshDisplay(string newValue)
        {
            // Called from an action posted to the GUI thread. Setting the same string again raises
            // no change notification, because a dependency property signals a change only when its
            // value differs.
            this.Aggregate = newValue;
        }
    }
}
