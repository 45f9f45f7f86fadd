/*
 * Measures how long an object's DataContractSerializer XML is, counted in characters.
 */
using System.Text;
using System.Xml;
using System.Runtime.Serialization;

namespace SYLELIN.OctEngine.Wcf.Services
{
    internal static class ExtentionMethods
    {
        /// <summary>
        /// The serializer is built for the static type T, not the runtime type, and the result is
        /// the number of UTF-16 characters, not bytes. A SerializationException gives -1; any other
        /// exception propagates.
        /// </summary>
        internal static long DataContractLengthX<T>(this T obj)
        {
            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                DataContractSerializer ser = new DataContractSerializer(typeof(T));
                using (XmlWriter writer = XmlWriter.Create(stringBuilder))
                {
                    ser.WriteObject(writer, obj);
                }

                return stringBuilder.Length;
            }
            catch (SerializationException)
            {
                return -1;
            }
        }
    }
}
