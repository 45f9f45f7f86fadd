/*
 * Copies a managed string into a null-terminated UTF-16 buffer from Marshal.StringToHGlobalUni.
 * The implicit char* conversion hands out that buffer, which stays owned here until Dispose frees
 * it.
 */
using System;
using System.Runtime.InteropServices;

namespace ManagedLib
{
	// Class to convert from a .NET string into WCHAR*
	internal unsafe class CStringToWchar : IDisposable
	{
		protected char* m_pStr;

		public CStringToWchar(string _Str)
		{
			m_pStr = null;
			ConvertToWchar(_Str);
		}

		public CStringToWchar()
		{
			m_pStr = null;
			ConvertToWchar("");
		}

		private void FreeObject()
		{
			if (m_pStr != null)
				Marshal.FreeHGlobal((IntPtr)m_pStr);
		}

		public void Assign(string _Str)
		{
			ConvertToWchar(_Str);
		}

		/// <summary>
		/// The pointer becomes invalid once this object is disposed or reassigned.
		/// </summary>
		public static implicit operator char*(CStringToWchar source)
		{
			return source.m_pStr;
		}

		private void ConvertToWchar(string _Str)
		{
			//free memory if there is any currently allocated
			if (m_pStr != null)
				Marshal.FreeHGlobal((IntPtr)m_pStr);

			// A null string becomes an empty buffer, so the pointer is never null after
			// construction.
			if (_Str == null)
			{
				m_pStr = (char*)(Marshal.StringToHGlobalUni("").ToPointer());
			}
			else
			{
				m_pStr = (char*)(Marshal.StringToHGlobalUni(_Str).ToPointer());
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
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
