using System;
using System.Resources;
using System.Threading;
using LUCSharp.Properties;

namespace LUCSharp
{
	/// <summary>
	/// Receives an XML-formatted document which is passed on to the JNI LU layer. 
	/// Returns the result in XML format with an optional binary data part.
	/// This C# implementation assumes the interface to JNILU
	/// is configured in the config.xml file.
	/// </summary>
	public class NIMLUImpl : NIM
	{
		/// <summary>
		/// Static, so every NIMLUImpl shares one worker thread and one managed layer.
		/// </summary>
		private static NIMLUWorkThread myNIMLUWork;
		private static int instanceCount;
		private string luConfigUrl = ".//config.xml";
		public NIMLUImpl()
		{
			Interlocked.Increment(ref instanceCount);
		}
		~NIMLUImpl()
		{
			// Only the last instance to be finalized releases the shared worker.
			if (Interlocked.Decrement(ref instanceCount) == 0 && myNIMLUWork != null)
			{
				myNIMLUWork.Exit();
				myNIMLUWork = null; //Release java
			}
		}

		public string LuConfigUrl
		{
			get { return luConfigUrl; }
			set { luConfigUrl = value; }
		}
		public void Init()
		{
			try
			{
				if (myNIMLUWork == null)
				{
					NIMLUConfigReader luConfReader = new NIMLUConfigReader();
					// Reads the configuration once here so a missing or malformed file fails
					// before the worker thread starts.
					NIMLUConfig luConfig = luConfReader.Read(luConfigUrl);
					myNIMLUWork = new NIMLUWorkThread(luConfigUrl);
				}
				// Runs on every call, so Init also restarts the engine after Shutdown.
				myNIMLUWork.Init();
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
		}
		public void Exit()
		{
			if (myNIMLUWork != null)
			{
				myNIMLUWork.Exit();
				// The ended worker cannot serve a later Init; the next Init starts a new one.
				myNIMLUWork = null;
			}
		}
		/// <summary>
		/// Init must have been called first; before that myNIMLUWork is null.
		/// </summary>
		public NIMResponse Execute(string sylelinXmlRequest, byte[][] binaryData)
		{
			NIMResponse nimLUResponse = new NIMResponse();
			try
			{
				nimLUResponse = myNIMLUWork.Execute(sylelinXmlRequest, binaryData);
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
			return nimLUResponse;
		}
		public NIMResponseNotJagged Execute(string sylelinXmlRequest, byte[,] binaryData,
			uint sizeY, uint sizeX)
		{
			NIMResponseNotJagged nimLUResponse = new NIMResponseNotJagged();
			try
			{
				nimLUResponse = myNIMLUWork.Execute(sylelinXmlRequest, binaryData,
					sizeY, sizeX);
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
			return nimLUResponse;
		}
		public void Shutdown()
		{
			try
			{
				if (myNIMLUWork != null)
				{
					myNIMLUWork.Shutdown(true);
				}
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
		}
	}
}
