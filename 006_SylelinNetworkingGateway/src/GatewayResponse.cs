/*
 * Carries the immutable result of processing a request: a command, XML, binary parts, and an error
 * code with a message. The three-argument constructor means success, with code 0 and an empty
 * message.
 */
namespace Sylelin.Networking.Gateway
{
    internal class GatewayResponse
    {
       private string _command;
       private string _xmlData;
       private byte[][] _binData;
       private int _nimErrorCode;
       private string _nimErrorMessage;

       internal GatewayResponse(string command, string xmlData, byte[][] binData, 
            int nimErrorCode, string nimErrorMessage)
        {
            _command = command;
            _xmlData = xmlData;
            _binData = binData;
            _nimErrorCode = nimErrorCode;
            _nimErrorMessage = nimErrorMessage;
        }

        internal GatewayResponse(string command, string xmlData, byte[][] binData) : this(command, xmlData, binData, 0, "") { }

        /// <summary>
        /// Copies the data and error fields from the NIMResponse; a null nimResp throws here,
        /// because its members are read directly.
        /// </summary>
        internal GatewayResponse(string command, LUCSharp.NIMResponse nimResp) :
            this (command, nimResp.SylelinXmlData, nimResp.BinaryData, nimResp.ErrorCode, nimResp.ErrorMessage) { }

        internal string Command { get { return _command; } }
        internal string SylelinXmlData { get { return _xmlData; } }
        internal byte[][] BinaryData { get { return _binData; } }
        internal int NimErrorCode { get { return _nimErrorCode; } }
        internal string NimErrorMessage { get { return _nimErrorMessage; } }
    }
}
