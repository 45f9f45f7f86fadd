/*
 * Supplies XPath get and set helpers, with boolean values stored as text, over an XML document and
 * namespace manager that a derived class must create before any helper is called.
 */
using System.Xml;
using SYLELIN.Utility.Logging;

namespace Sylelin.Networking.Gateway
{
    public class BaseXmlDataHandler
    {
        protected XmlNamespaceManager _namespace;
        protected XmlDocument _doc;
        
        /// <summary>
        /// Uses only the first matching node; a missing node is logged and returned as an empty
        /// string, so callers cannot tell a missing node from an empty one.
        /// </summary>
        protected string GetDomValue(string xPath)
        {
            XmlNode element = _doc.SelectSingleNode(xPath, _namespace);
            if (element != null)
            {
                return element.InnerText;
            }

            Logger.Log.ErrorFormat("Cannot find xml node for {0}", xPath);
            return string.Empty;
        }

        protected void SetDomValue(string xPath, string value)
        {
            XmlNode element = _doc.SelectSingleNode(xPath, _namespace);
            if (element != null)
            {
                element.InnerText = value;
            }
            else
            {
                Logger.Log.ErrorFormat("Cannot find xml node for {0}", xPath);
            }

        }

        /// <summary>
        /// Lower-cases the text before matching, so "TRUE" gives true. A missing node yields an
        /// empty string here and therefore throws, as does any other word such as "yes".
        /// </summary>
        protected bool GetBoolDomValue(string xPath)
        {
            string value = GetDomValue(xPath).ToLower();
            switch (value)
            {
                case "true":
                case "1":
                    return true;
                case "false":
                case "0":
                    return false;
            }

            throw new System.Exception(string.Format("The boolean field is missing or has wrong value: \"{0}\"", value));
        }

        protected void SetBoolDomValue(string xPath, bool value)
        {
            if (value)
            {
                SetDomValue(xPath, "true");
            }
            else
            {
                SetDomValue(xPath, "false");
            }
        }
    }
}
