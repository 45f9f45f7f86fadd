/*
 * Reads the statusLogField section into a default collection of named field elements. Each element
 * holds a heading, units, a default value, and numeric and default flags. The add elements sit
 * directly in the section, and every attribute except name is optional, falling back to the
 * default declared on its property.
 */
using System.Configuration;

namespace SYLELIN.OctEngine.Wcf.Utility.Configuration
{
    /// <summary>
    /// The 'statusLogField' section: &lt;add name="log.field" heading="..." units="..." isNumeric="true" defaultValue="" isDefault="false"/&gt;
    /// </summary>
    public class StatusLogFieldConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public NamedElementCollection<StatusLogFieldConfigurationElement> StatusLogFields
        {
            get { return (NamedElementCollection<StatusLogFieldConfigurationElement>)base[""]; }
        }
    }

    public class StatusLogFieldConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name { get { return (string)this["name"]; } }

        /// <summary>
        /// An empty string when omitted. It is kept as text whether or not the field is numeric.
        /// </summary>
        [ConfigurationProperty("defaultValue", DefaultValue = "")]
        public string DefaultValue { get { return (string)this["defaultValue"]; } }

        [ConfigurationProperty("isNumeric", DefaultValue = false)]
        public bool IsNumeric { get { return (bool)this["isNumeric"]; } }

        [ConfigurationProperty("heading", DefaultValue = "")]
        public string Heading { get { return (string)this["heading"]; } }

        [ConfigurationProperty("units", DefaultValue = "")]
        public string Units { get { return (string)this["units"]; } }

        [ConfigurationProperty("isDefault", DefaultValue = false)]
        public bool IsDefault { get { return (bool)this["isDefault"]; } }
    }
}
