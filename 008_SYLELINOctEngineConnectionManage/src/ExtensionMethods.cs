/*
 * Extension helpers that turn a BindingCode into a binding type name, fill a byte buffer from a
 * stream and then close that stream, and reset every element of an array.
 */
namespace SYLELIN.OctEngine.ConnectionManager
{
    using System;
    using System.Diagnostics;
    using System.IO;

    public static class ExtensionMethods
    {
        public static string ToPrefix(this BindingCode bindingCode)
        {
            var output = string.Empty;
            switch (bindingCode)
            {
                case BindingCode.NamedPipes:
                    output = "NetNamedPipeBinding";
                    break;
                case BindingCode.Tcp:
                    output = "NetTcpBinding";
                    break;
                case BindingCode.Basic:
                    output = "BasicHttpBinding";
                    break;
                case BindingCode.WSHttp:
                    output = "WSHttpBinding";
                    break;
                // Any BindingCode value not matched above, including one cast from an unlisted
                // integer, throws rather than returning an empty prefix.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return output;
        }

        /// <summary>
        /// The stream is always closed on return, so callers must not use it afterwards;
        /// destinationBuffer must hold at least length bytes.
        /// </summary>
        public static void ReadToEnd(this Stream stream, byte[] destinationBuffer, int length)
        {
            var totalBytesRead = 0;
            while (totalBytesRead < length)
            {
                var numBytesRead = stream.Read(destinationBuffer, totalBytesRead, length - totalBytesRead);
                if (numBytesRead <= 0)
                {
                    // Read returning zero means the stream ended early, so fewer than length bytes
                    // may be filled and the caller is not told.
                    break;
                }

                totalBytesRead += numBytesRead;
            }

            // Close here
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            stream.Close();

            stopWatch.Stop();
        }

        public static void Clear<T>(this T[] arrayToClear)
        {
            for (var i = 0; i < arrayToClear.Length; i++)
            {
                // Each slot becomes default(T), for example 0 in an int array or null in a string
                // array.
                arrayToClear[i] = default(T);
            }
        }
    }
}
