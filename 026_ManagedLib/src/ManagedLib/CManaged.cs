// This is the main DLL file.

using System;
using System.Runtime.InteropServices;

namespace ManagedLib
{
	/// <summary>
	/// Wraps one native object and its Java VM. Every native call except create and destroy obtains
	/// a thread pointer first and releases the thread afterwards.
	/// </summary>
	public class CManaged : Exception, IDisposable
	{
		/// <summary>
		/// Points to a block allocated on the CRT heap and passed to every JniLU call. It is null
		/// after a failed create or after FreeObject.
		/// </summary>
		private unsafe CUnmanaged* m_pUnmanaged;

		public unsafe CManaged(string javaHome, string[] vmArgs)
		{
			// Creates the native NIM object and its Java VM, then initialises the NIM
			m_pUnmanaged = (CUnmanaged*)CrtHeap.New(sizeof(CUnmanaged));
			// A null vmArgs array is treated as zero arguments.
			int argCount = vmArgs == null ? 0 : vmArgs.Length;
			CStringToWchar home = new CStringToWchar(javaHome);
			CStringToWchar[] args = new CStringToWchar[argCount];
			// Math.Max keeps the allocation non-empty: with 0 arguments one slot is still
			// reserved, and DLL_create receives a count of 0.
			char** pArgs = (char**)CrtHeap.New(Math.Max(argCount, 1) * sizeof(char*));
			bool created;
			try
			{
				for (int i = 0; i < argCount; i++)
				{
					args[i] = new CStringToWchar(vmArgs[i]);
					// The implicit conversion yields the buffer owned by args[i]. It stays valid
					// until the finally block disposes it after DLL_create.
					pArgs[i] = args[i];
				}
				created = JniLU.DLL_create(m_pUnmanaged, home, pArgs, (uint)argCount);
			}
			finally
			{
				home.Dispose();
				// Slots are null if a conversion threw partway through the loop, hence the
				// null-conditional call.
				foreach (CStringToWchar arg in args)
					arg?.Dispose();
				CrtHeap.Delete(pArgs);
			}
			// On failure the native block is freed and the field cleared before throwing, so
			// FreeObject has nothing left to release. Init runs only after a successful create.
			if (created == false)
			{
				CrtHeap.Delete(m_pUnmanaged);
				m_pUnmanaged = null;
				throw new Exception("Cannot create the Java VM for NIM. Please check NIM config parameter java-home.");
			}
			Init();
		}

		private unsafe void FreeObject()
		{
			// Working through a local copy and then setting the field to null makes a second call
			// do nothing.
			CUnmanaged* pLocalPointer = m_pUnmanaged;
			if (pLocalPointer != null)
			{
				JniLU.DLL_destroy(pLocalPointer);
				CrtHeap.Delete(pLocalPointer);
				m_pUnmanaged = null;
			}
		}

		/// <summary>
		/// Sends the request and the binary rows to the native side, then copies every field of the
		/// native result into managed objects. After that it destroys the native result and
		/// releases the thread.
		/// </summary>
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

			// Its row pointers, row count and size array are passed to DLL_execute, and it is
			// disposed only after the whole call.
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
					// CWcharToString copies the text into a managed string, so these values
					// outlive DLL_destroyresult.
					ResponseXmlSylelin = new CWcharToString(JniLU.DLL_getElementXmlInDataSylelinBinary(m_pUnmanaged, pResult));
					managedResult.m_sylelinXmlData = ResponseXmlSylelin;
					ResponseErrorMessage = new CWcharToString(JniLU.DLL_getElementErrorMessage(m_pUnmanaged, pResult));
					managedResult.m_errorMessage = ResponseErrorMessage;
					ResponseBinaryDataSubDir = new CWcharToString(JniLU.DLL_getElementBinaryDataSubDirectory(m_pUnmanaged, pResult));
					managedResult.m_binaryDataSubdirectory = ResponseBinaryDataSubDir;

					managedResult.m_errorCode = JniLU.DLL_getElementErrorCode(m_pUnmanaged, pResult);

					// A null pointer for row 0 means the result has no binary data at all, and
					// m_BinaryData stays null.
					if (JniLU.DLL_getBinaryDataX(m_pUnmanaged, pResult, 0) != null)
					{
						XSize = JniLU.DLL_getDataSizeX(m_pUnmanaged, pResult);
						managedResult.m_BinaryData = new byte[XSize][];

						// DLL_getDataSizeX supplies the row count, and DLL_getDataSizeXY supplies
						// each row's length. A row whose pointer is null stays a zero-filled array
						// of that length.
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
					// -2 marks a failure of the call itself rather than an error reported by the
					// native result. The message depends on whether Java ran out of memory.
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

				// The native result has already been destroyed, so managedResult holds only
				// managed copies.
				return managedResult;
			}
			finally
			{
				// Runs whether or not the native call or the copying threw.
				_pManagedBinaryData.Dispose();
			}
		}

		/// <summary>
		/// Same call sequence as the jagged overload, but it accepts a rectangular array with
		/// explicit row and column counts.
		/// </summary>
		public unsafe CNIMLUResponse Execute(string _sylelinRequest, byte[,] _BinaryData, uint _SizeY, uint _SizeX)
		{
			// Same call as the jagged Execute; rows come from the rectangular array and the result
			// rows are returned as one rectangle as wide as the longest row
			void* threadPtr = JniLU.DLL_obtainthread(m_pUnmanaged);
			CManaged2DArrayToIntPtr _pManagedBinaryData = new CManaged2DArrayToIntPtr(_BinaryData, _SizeY, _SizeX);
			try
			{
				void* pResult;
				CStringToWchar sylelinRequest = new CStringToWchar(_sylelinRequest);
				try
				{
					pResult = JniLU.DLL_execute(m_pUnmanaged, threadPtr, sylelinRequest, _pManagedBinaryData.GetArrayXBytePtr(), _pManagedBinaryData.GetYSize(), _pManagedBinaryData.GetXSizePtr());
				}
				finally
				{
					sylelinRequest.Dispose();
				}

				CNIMLUResponse managedResult = new CNIMLUResponse();
				if (JniLU.DLL_deleteLastErrorByMessage(m_pUnmanaged) == true && JniLU.DLL_checkResultPointerIsValid(m_pUnmanaged, pResult) == true)
				{
					managedResult.m_sylelinXmlData = new CWcharToString(JniLU.DLL_getElementXmlInDataSylelinBinary(m_pUnmanaged, pResult));
					managedResult.m_errorMessage = new CWcharToString(JniLU.DLL_getElementErrorMessage(m_pUnmanaged, pResult));
					managedResult.m_binaryDataSubdirectory = new CWcharToString(JniLU.DLL_getElementBinaryDataSubDirectory(m_pUnmanaged, pResult));
					managedResult.m_errorCode = JniLU.DLL_getElementErrorCode(m_pUnmanaged, pResult);

					if (JniLU.DLL_getBinaryDataX(m_pUnmanaged, pResult, 0) != null)
					{
						uint sizeY = JniLU.DLL_getDataSizeX(m_pUnmanaged, pResult);
						// The width is the longest row. For example, rows of 3, 5 and 2 bytes give
						// a 3×5 array, with shorter rows zero-padded at the end.
						uint sizeX = 0;
						for (uint indexY = 0; indexY < sizeY; indexY++)
							sizeX = Math.Max(sizeX, JniLU.DLL_getDataSizeXY(m_pUnmanaged, pResult, indexY));
						managedResult.m_BinaryData = new byte[sizeY, sizeX];
						// Pinning exposes the array as contiguous row-major bytes, so row indexY
						// starts at offset indexY*sizeX. Row 2 of a 5-wide array starts at byte
						// 10.
						fixed (byte* pTarget = managedResult.m_BinaryData)
						{
							for (uint indexY = 0; indexY < sizeY; indexY++)
							{
								byte* pRow = JniLU.DLL_getBinaryDataX(m_pUnmanaged, pResult, indexY);
								// The destination limit is sizeX, and each row's length is at most
								// sizeX because sizeX is the maximum. Rows with a null pointer
								// stay zero.
								if (pRow != null)
									Buffer.MemoryCopy(pRow, pTarget + indexY * sizeX, sizeX, JniLU.DLL_getDataSizeXY(m_pUnmanaged, pResult, indexY));
							}
						}
					}
				}
				else
				{
					// Same failure handling as the jagged overload.
					managedResult.m_errorCode = -2;
					managedResult.m_errorMessage = JniLU.DLL_checkHasJavaOutOfMemoryError(m_pUnmanaged, pResult) == true
						? "Not enough heap memory in the java environment to transfer data. Please check or increase NIM config parameter -Xmx."
						: "Unable to call NIM, please restart NIM";
				}

				// Safe to destroy here because every field has already been copied into managed
				// memory.
				JniLU.DLL_destroyresult(m_pUnmanaged, pResult);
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
			// The thread is released before the result is checked, so a false return still
			// releases it before throwing.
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
			// Same pattern as Init: release the thread first, then throw if the call returned
			// false.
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
			// The native result is not checked, so this method never throws for a failed exit.
			JniLU.DLL_exit(m_pUnmanaged, threadPtr);
			JniLU.DLL_releasethread(m_pUnmanaged);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The native object is released only on the explicit Dispose path.
			if (disposing)
			{
				// Call native object dtor
				FreeObject();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Nothing remains for a finalizer to do once the native object is freed.
			GC.SuppressFinalize(this);
		}
	}
}
