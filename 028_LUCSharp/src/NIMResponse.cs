/*
 * Carries the result of the jagged-array Execute: binary data, XML text, an error code and
 * message, and a binary-data subdirectory, copied field by field from the managed library's
 * response.
 */
namespace LUCSharp
{
	public class NIMResponse
	{
		private byte[][] binaryData;
		private string sylelinXmlData;
		private int errorCode;
		private string errorMessage;
		private string binaryDataSubdirectory;

		public byte[][] BinaryData
		{
			get { return binaryData; }
			set { binaryData = value; }
		}

		public string SylelinXmlData
		{
			get { return sylelinXmlData; }
			set { sylelinXmlData = value; }
		}

		public int ErrorCode
		{
			get { return errorCode; }
			set { errorCode = value; }
		}

		public string ErrorMessage
		{
			get { return errorMessage; }
			set { errorMessage = value; }
		}

		public string BinaryDataSubdirectory
		{
			get { return binaryDataSubdirectory; }
			set { binaryDataSubdirectory = value; }
		}
	}
}
