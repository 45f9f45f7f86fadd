using System.Configuration;

namespace SYLELIN.OctEngine.Wcf.Utility.Configuration
{
    /// <summary>
    /// A list of &lt;add name="..." .../&gt; elements, keyed by name, as used by the status sections.
    /// </summary>
    public class NamedElementCollection<T> : ConfigurationElementCollection where T : ConfigurationElement, new()
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return element.ElementInformation.Properties["name"].Value;
        }
    }
}
