/*
 * Contract for running an XML request with jagged or rectangular binary data, plus init, shutdown
 * and exit calls.
 */
using System;
namespace LUCSharp
{
	public interface NIM
	{
		NIMResponse Execute(String sylelinXmlRequest, byte[][] binaryData);
		NIMResponseNotJagged Execute(String sylelinXmlRequest, byte[,] binaryData, 
			uint sizeY, uint sizeX);
		void Shutdown();
		void Init();
		void Exit();
		string LuConfigUrl { get; set; }
	}
}
