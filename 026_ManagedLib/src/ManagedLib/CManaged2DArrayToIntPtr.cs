/*
 * Describes a managed byte array to native code as a CRT-heap array of row pointers, a per-row
 * size array and a row count. GC handles keep the rows in place, and disposal frees the native
 * arrays and releases every allocated handle.
 */
using System;
using System.Runtime.InteropServices;

namespace ManagedLib
{
	internal unsafe partial class CManaged2DArrayToIntPtr : IDisposable
	{
		//Reserve memory for Garbage Collection
		private GCHandle[] m_pGCHandle;

		/// <summary>
		/// Row pointers, one per row, on the CRT heap.
		/// </summary>
		private byte** m_pArrayXBytePtr;
		/// <summary>
		/// Byte length of each row, indexed like the row pointers.
		/// </summary>
		private uint* m_pArrayXSize;
		private uint m_ArrayYSize;

		//Constructors and destructors
		private void IniObject()
		{
			//Reserve memory for Garbage Collection
			m_pGCHandle = null;

			m_pArrayXBytePtr = null;
			m_pArrayXSize = null;
			m_ArrayYSize = 0;
		}

		private void FreeObject()
		{
			if (m_pArrayXBytePtr != null)
				CrtHeap.Delete(m_pArrayXBytePtr);
			if (m_pArrayXSize != null)
				CrtHeap.Delete(m_pArrayXSize);

			if (m_pGCHandle != null)
			{
				int indX;
				// Handles that were never allocated report IsAllocated false and are skipped.
				for (indX = 0; indX < m_pGCHandle.Length; indX++)
				{
					if (m_pGCHandle[indX].IsAllocated)
						m_pGCHandle[indX].Free();
				}
			}
		}

		public uint GetYSize()
		{
			return m_ArrayYSize;
		}

		public uint* GetXSizePtr()
		{
			return m_pArrayXSize;
		}

		public byte** GetArrayXBytePtr()
		{
			return m_pArrayXBytePtr;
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
	} // of class
}
