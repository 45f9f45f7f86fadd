/*
 * Copies a null-terminated UTF-16 native string into a managed string. The text therefore survives
 * the freeing of the native buffer, and a null pointer yields an empty string.
 */
using System;
using System.Runtime.InteropServices;

namespace ManagedLib
{
	// Wchar to .Net Class... also performs some of the marshaling for char * sizes
	internal unsafe class CWcharToString
	{
		protected string m_Str;

		public CWcharToString(char* _pSrc)
		{
			if (_pSrc == null)
				m_Str = "";
			else
				m_Str = Marshal.PtrToStringUni((IntPtr)_pSrc);
		}

		public CWcharToString()
		{
			m_Str = "";
		}

		public int GetLength()
		{
			return m_Str.Length;
		}

		public void Assign(char* _pSrc)
		{
			if (_pSrc == null)
				m_Str = "";
			else
				m_Str = Marshal.PtrToStringUni((IntPtr)_pSrc);
		}

		public static implicit operator string(CWcharToString source)
		{
			return source.m_Str;
		}

		public bool IsEmpty()
		{
			// Returns true only when the stored string has length 0.
			return m_Str.Length > 0 ? false : true;
		}

		private void ConvertToString(char* _pSrc)
		{
			if (_pSrc == null)
				m_Str = "";
			else
				m_Str = Marshal.PtrToStringUni((IntPtr)_pSrc);
		}
	}
}
