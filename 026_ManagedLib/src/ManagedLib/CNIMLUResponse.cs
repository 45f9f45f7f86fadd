namespace ManagedLib
{
	// Result of CManaged.Execute for rectangular binary data
	public class CNIMLUResponse
	{
		public byte[,] m_BinaryData;
		public string m_sylelinXmlData;
		public int m_errorCode;
		public string m_errorMessage;
		public string m_binaryDataSubdirectory;
	}

	// Result of CManaged.Execute for jagged binary data
	public class CNIMLUResponseJagged
	{
		public byte[][] m_BinaryData;
		public string m_sylelinXmlData;
		public int m_errorCode;
		public string m_errorMessage;
		public string m_binaryDataSubdirectory;
	}
}
