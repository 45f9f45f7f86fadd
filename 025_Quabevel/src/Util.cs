using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;


namespace Quabevel
{
    /// <summary>
    /// General utility functions
    /// </summary>
    class Util
    {
        /// <summary>
        /// Deep copy the specified object by serializing it.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static T Clone<T>(T source)
        {
            // Null input returns default(T) without serializing.
            if (Object.ReferenceEquals(source, null)) return default(T);
            var binFormatter = new BinaryFormatter();
            var stream = new MemoryStream();
            try
            {
                // Requires the whole object graph to be marked serializable, or this throws.
                binFormatter.Serialize(stream, source);
                // Rewind so deserialization reads from the first byte written.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)binFormatter.Deserialize(stream);
            }
            finally
            {
                if (stream != null) stream.Dispose();
            }
        }
        /// <summary>
        /// Convert the string name of an enum to the typed enum.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T ToEnum<T>(string value)
        {
            // Matching ignores case; an unknown name throws.
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// Serialize the given object to the given file Name (XML)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="fname"></param>
        public static void SaveXML<T>(T obj, string fname)
        {
            // T is given again as an extra type; the serializer needs a public parameterless
            // constructor on T.
            XmlSerializer ser = new XmlSerializer(typeof(T), new Type[] { typeof(T) });
            // Creates or overwrites the file with the default encoding.
            TextWriter m = new StreamWriter(fname);
            try
            {
                ser.Serialize(m, obj);
            }
            finally
            {
                if (m != null) m.Dispose();
            }            
        }
        /// <summary>
        /// Deserialize the given object from the given XML file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fname"></param>
        /// <returns></returns>
        public static T LoadXML<T>(string fname)
        {

            XmlSerializer ser = new XmlSerializer(typeof(T), new Type[] { typeof(T) });
            // FileMode.Open throws if the file does not exist.
            FileStream m = new FileStream(fname, FileMode.Open);
            try
            {
                return (T)ser.Deserialize(m);
            }
            finally
            {
                if (m != null) m.Dispose();
            }

        }
    }
    /// <summary>
    /// Debug Flags to use with ConditionalAttribute for selective tracing
    /// </summary>
    [Flags]
    enum DebugContexts : long
    {
        None = 0,
        VideoPanelPaint = 1,
        VideoPanelMouse = 2,
        VideoPanelScroll = 4,
        VideoPanelMessage = 8,
        GroupBoxButton = 16,
        /// <summary>
        /// Values skip bits, so flags do not occupy a contiguous range.
        /// </summary>
        StreamBufferMgmt = 256,
        ApiSetProperty = 1<<12,
        ApiWriteRegister = 1<<13,
        ApiEvents = 1<<14,
        ApiImageCapture = 1<<16,
        PropertyTreeNotification = 1 << 20,
        pixelDefectOperations = 1<<21,
    }

}
