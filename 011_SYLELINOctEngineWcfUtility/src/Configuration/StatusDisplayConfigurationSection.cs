/*
 * Reads the statusDisplay section of the configuration file into typed elements. The unnamed
 * default collection lets the add elements sit directly inside the section. Each element exposes
 * its attributes as read-only properties, and any attribute left out takes its declared default.
 */
using System.Configuration;

namespace SYLELIN.OctEngine.Wcf.Utility.Configuration
{
    /// <summary>
    /// The 'statusDisplay' section: &lt;add name="..." logName="..." logField="..." aggregate="Average" group="..." heading="..."/&gt;
    /// </summary>
    public class StatusDisplayConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public NamedElementCollection<StatusDisplayConfigurationElement> StatusDisplays
        {
            // The empty key names the default collection declared by the attribute above.
            get { return (NamedElementCollection<StatusDisplayConfigurationElement>)base[""]; }
        }
    }

    public class StatusDisplayConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// An element without a name is rejected when the section is read. The name is also the key
        /// used to find elements in the collection.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name { get { return (string)this["name"]; } }

        [ConfigurationProperty("logName", DefaultValue = "")]
        public string LogName { get { return (string)this["logName"]; } }

        [ConfigurationProperty("logField", DefaultValue = "")]
        public string LogField { get { return (string)this["logField"]; } }

        /// <summary>
        /// Defaults to LastValue when the attribute is absent. The string is returned exactly as
        /// written and is not checked here.
        /// </summary>
        [ConfigurationProperty("aggregate", DefaultValue = "LastValue")]
        public string Aggregate { get { return (string)this["aggregate"]; } }

        [ConfigurationProperty("group", DefaultValue = "")]
        public string Group { get { return (string)this["group"]; } }

        [ConfigurationProperty("heading", DefaultValue = "")]
        public string Heading { get { return (string)this["heading"]; } }

        [ConfigurationProperty("units", DefaultValue = "")]
        public string Units { get { return (string)this["units"]; } }

        [ConfigurationProperty("isNumeric", DefaultValue = false)]
        public bool IsNumeric { get { return (bool)this["isNumeric"]; } }

        [ConfigurationProperty("description", DefaultValue = "")]
        public string Description { get { return (string)this["description"]; } }
    }
}
