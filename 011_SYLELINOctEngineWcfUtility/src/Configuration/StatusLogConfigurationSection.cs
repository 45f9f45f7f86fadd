/*
 * Reads the statusLog section: an isEnabled flag on the section itself, plus a default collection
 * of named log elements. Each element carries a length, file path, delimiter and clear flag, and
 * any attribute left out takes the default declared on its property.
 */
using System.Configuration;

namespace SYLELIN.OctEngine.Wcf.Utility.Configuration
{
    /// <summary>
    /// The 'statusLog' section: &lt;statusLog isEnabled="true"&gt;&lt;add name="operationLog" logLength="100" filePath="..."/&gt;&lt;/statusLog&gt;
    /// </summary>
    public class StatusLogConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Logging stays off unless the section sets isEnabled to true.
        /// </summary>
        [ConfigurationProperty("isEnabled", DefaultValue = false)]
        public bool IsEnabled { get { return (bool)this["isEnabled"]; } }

        [ConfigurationProperty("", IsDefaultCollection = true)]
        public NamedElementCollection<StatusLogConfigurationElement> StatusLogs
        {
            get { return (NamedElementCollection<StatusLogConfigurationElement>)base[""]; }
        }
    }

    public class StatusLogConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name { get { return (string)this["name"]; } }

        /// <summary>
        /// Defaults to 100 entries when the attribute is omitted.
        /// </summary>
        [ConfigurationProperty("logLength", DefaultValue = 100)]
        public int LogLength { get { return (int)this["logLength"]; } }

        [ConfigurationProperty("filePath", DefaultValue = "")]
        public string FilePath { get { return (string)this["filePath"]; } }

        /// <summary>
        /// Defaults to a comma unless the element sets another delimiter.
        /// </summary>
        [ConfigurationProperty("delimiter", DefaultValue = ",")]
        public string Delimiter { get { return (string)this["delimiter"]; } }

        [ConfigurationProperty("clearLogFile", DefaultValue = false)]
        public bool ClearLogFile { get { return (bool)this["clearLogFile"]; } }
    }
}
