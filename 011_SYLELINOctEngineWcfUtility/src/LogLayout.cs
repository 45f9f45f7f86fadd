/*
 * Wraps a service-side LogLayoutData as a WPF DependencyObject so its heading and per-field
 * headings, units and numeric flags can be bound. The constructor copies each incoming sequence
 * into a new collection owned by this object and stores that instance as the matching dependency
 * property value. The getters then return that same instance, so later changes to the source data
 * are not seen. As a DependencyObject it is tied to the thread that creates it.
 */
using System.Collections.ObjectModel;
using System.Windows;

using SYLELIN.OctEngine.Wcf.Utility.Service;


namespace SYLELIN.OctEngine.Wcf.Utility
{
    public class LogLayout : DependencyObject
    {
        public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register("Heading", typeof (string), typeof (LogLayout), new PropertyMetadata(""));
        public static readonly DependencyProperty FieldHeadingsProperty = DependencyProperty.Register("FieldHeadings", typeof(Collection<string>), typeof(LogLayout));
        public static readonly DependencyProperty FieldUnitsProperty = DependencyProperty.Register("FieldUnits", typeof(Collection<string>), typeof(LogLayout));
        public static readonly DependencyProperty FieldIsNumericProperty = DependencyProperty.Register("FieldIsNumeric", typeof(Collection<bool>), typeof(LogLayout));

        /// <summary>
        /// Backing instances that the constructor fills and passes to SetValue. Collection&lt;T&gt;
        /// raises no change notifications, so edits after construction do not refresh bindings.
        /// </summary>
        private readonly Collection<string> _fieldHeadings = new Collection<string>();
        private readonly Collection<string> _fieldUnits = new Collection<string>();
        private readonly Collection<bool> _fieldIsNumeric = new Collection<bool>();


        public LogLayout(LogLayoutData logLayoutData)
        {
            Heading = logLayoutData.Heading;

            // Each sequence is copied as given, with no check that the three counts match. A null
            // sequence throws when enumerated.
            foreach (string fieldHeading in logLayoutData.FieldHeadings) _fieldHeadings.Add(fieldHeading);
            foreach (string fieldUnit in logLayoutData.FieldUnits) _fieldUnits.Add(fieldUnit);
            foreach (bool fieldIsNumeric in logLayoutData.FieldIsNumeric) _fieldIsNumeric.Add(fieldIsNumeric);

            SetValue(FieldHeadingsProperty, _fieldHeadings);
            SetValue(FieldUnitsProperty, _fieldUnits);
            SetValue(FieldIsNumericProperty, _fieldIsNumeric);
        }


        public string Heading
        {
            get {    return (string)GetValue(HeadingProperty);   }
            set {    SetValue(HeadingProperty, value); }
        }

        /// <summary>
        /// Has no setter, so the collection can only be replaced through SetValue on
        /// FieldHeadingsProperty.
        /// </summary>
        public Collection<string> FieldHeadings
        {
            get { return (Collection<string>)GetValue(FieldHeadingsProperty); }
        }

        public Collection<string> FieldUnits
        {
            get { return (Collection<string>)GetValue(FieldUnitsProperty); }
        }

        public Collection<bool> FieldIsNumeric
        {
            get { return (Collection<bool>)GetValue(FieldIsNumericProperty); }
        }
    }
}
