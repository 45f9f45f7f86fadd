/*
 * Pairs request XML with its binary parts; both fields are set once in the constructor.
 */
using LUCSharp;

namespace Sylelin.Networking.Gateway
{
    public class NimRequest
    {
        public readonly string XmlData;
        public readonly byte[][] BinData;

        public NimRequest(string xmlData, byte[][] binData)
        {
            XmlData = xmlData;
            BinData = binData;
        }
    }
}
