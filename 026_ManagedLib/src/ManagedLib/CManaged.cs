// This is the main DLL file.

using System;
using System.Runtime.InteropServices;

namespace ManagedLib
{
	public class CManaged : Exception, IDisposable
	{
		private unsafe CUnmanaged* m_pUnmanaged;

		private unsafe void FreeObject()
		{
			CUnmanaged* pLocalPointer = m_pUnmanaged;
			if (pLocalPointer != null)
			{
				JniLU.DLL_destroy(pLocalPointer);
				CrtHeap.Delete(pLocalPointer);
			}
		}

		public unsafe CNIMLUResponseJagged Execute(string _sylelinRequest, byte[][] _BinaryData)
		{
			//Initial declaration for function called 
			void* pResult;
			uint XSize;
			//For each input string from .NET		
			uint indexY;
			CWcharToString ResponseXmlSylelin;
			CWcharToString ResponseErrorMessage;
			CWcharToString ResponseBinaryDataSubDir;
			CStringToWchar sylelinRequest;
			byte* _pManagedArrayForBinaryData;
			uint binaryDataSizeXY;

			// Get Native Java Thread Pointer	
			void* threadPtr = JniLU.DLL_obtainthread(m_pUnmanaged);

			CManaged2DArrayToIntPtr _pManagedBinaryData = new CManaged2DArrayToIntPtr(_BinaryData);

			try
			{
				sylelinRequest = new CStringToWchar(_sylelinRequest);
				try
				{
					pResult = JniLU.DLL_execute(m_pUnmanaged, threadPtr, sylelinRequest, _pManagedBinaryData.GetArrayXBytePtr(), _pManagedBinaryData.GetYSize(), _pManagedBinaryData.GetXSizePtr());
				}
				finally
				{
					//Clean up
					sylelinRequest.Dispose();
				}

				CNIMLUResponseJagged managedResult = new CNIMLUResponseJagged();
				//If the DLL call was successsful, return the string.. 
				if (JniLU.DLL_deleteLastErrorByMessage(m_pUnmanaged) == true && JniLU.DLL_checkResultPointerIsValid(m_pUnmanaged, pResult) == true)
				{
					ResponseXmlSylelin = new CWcharToString(JniLU.DLL_getElementXmlInDataSylelinBinary(m_pUnmanaged, pResult));
					managedResult.m_sylelinXmlData = ResponseXmlSylelin;
					ResponseErrorMessage = new CWcharToString(JniLU.DLL_getElementErrorMessage(m_pUnmanaged, pResult));
					managedResult.m_errorMessage = ResponseErrorMessage;
					ResponseBinaryDataSubDir = new CWcharToString(JniLU.DLL_getElementBinaryDataSubDirectory(m_pUnmanaged, pResult));
					managedResult.m_binaryDataSubdirectory = ResponseBinaryDataSubDir;

					managedResult.m_errorCode = JniLU.DLL_getElementErrorCode(m_pUnmanaged, pResult);

					if (JniLU.DLL_getBinaryDataX(m_pUnmanaged, pResult, 0) != null)
					{
						XSize = JniLU.DLL_getDataSizeX(m_pUnmanaged, pResult);
						managedResult.m_BinaryData = new byte[XSize][];

						for (indexY = 0; indexY < XSize; indexY++)
						{
							binaryDataSizeXY = JniLU.DLL_getDataSizeXY(m_pUnmanaged, pResult, indexY);	//element size
							managedResult.m_BinaryData[indexY] = new byte[binaryDataSizeXY];
							_pManagedArrayForBinaryData = JniLU.DLL_getBinaryDataX(m_pUnmanaged, pResult, indexY);
							if (_pManagedArrayForBinaryData != null)
							{
								Marshal.Copy((IntPtr)_pManagedArrayForBinaryData, managedResult.m_BinaryData[indexY], 0, (int)binaryDataSizeXY);
							}
						}
					}
					else
					{
						managedResult.m_BinaryData = null;
					}
				}
				else
				{
					managedResult.m_errorCode = -2;
					if (JniLU.DLL_checkHasJavaOutOfMemoryError(m_pUnmanaged, pResult) == true)
					{
						managedResult.m_errorMessage = "Not enough heap memory in the java environment to transfer data. Please check or increase NIM config parameter -Xmx.";
					}
					else
					{
						managedResult.m_errorMessage = "Unable to call NIM, please restart NIM";
					}
				}

				//Finally delete the contents of returned structure
				JniLU.DLL_destroyresult(m_pUnmanaged, pResult);

				//Release the thread
				JniLU.DLL_releasethread(m_pUnmanaged);

				return managedResult;
			}
			finally
			{
				_pManagedBinaryData.Dispose();
			}
		}

		public unsafe void Init()
		{
			void* threadPtr = JniLU.DLL_obtainthread(m_pUnmanaged);
			bool initReturn = JniLU.DLL_init(m_pUnmanaged, threadPtr);
			JniLU.DLL_releasethread(m_pUnmanaged);
			if (initReturn == false)
			{
				throw new Exception("Cannot initialise NIM. Please consult NIM log and error-log files for details.");
			}
		}

		public unsafe void Shutdown()
		{
			void* threadPtr = JniLU.DLL_obtainthread(m_pUnmanaged);
			bool shutdownReturn = JniLU.DLL_shutdown(m_pUnmanaged, threadPtr);
			JniLU.DLL_releasethread(m_pUnmanaged);
			if (shutdownReturn == false)
			{
				throw new Exception("Cannot shutdown NIM. Please consult NIM log and error-log files for details.");
			}
		}

		public unsafe void Exit()
		{
			void* threadPtr = JniLU.DLL_obtainthread(m_pUnmanaged);
			JniLU.DLL_exit(m_pUnmanaged, threadPtr);
			JniLU.DLL_releasethread(m_pUnmanaged);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Call native object dtor
				FreeObject();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
