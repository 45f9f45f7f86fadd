/*
 * Pins managed byte rows and builds two native arrays, one of row pointers and one of row lengths,
 * so native code can read jagged or rectangular data without a copy. The GCHandles are kept in
 * m_pGCHandle because the pointers stay valid only while the arrays remain pinned.
 */
using System;
using System.Runtime.InteropServices;

namespace ManagedLib
{
	// Pins managed binary data and hands it to the native side as row pointers plus row lengths
	internal unsafe partial class CManaged2DArrayToIntPtr
	{
		public CManaged2DArrayToIntPtr(byte[][] _Array)
		{
			IniObject();
			if (_Array == null || _Array.Length == 0)
				return;

			m_ArrayYSize = (uint)_Array.Length;
			m_pGCHandle = new GCHandle[_Array.Length];
			m_pArrayXBytePtr = (byte**)CrtHeap.New(_Array.Length * sizeof(byte*));
			m_pArrayXSize = (uint*)CrtHeap.New(_Array.Length * sizeof(uint));
			for (int indY = 0; indY < _Array.Length; indY++)
			{
				byte[] row = _Array[indY] ?? new byte[0];
				m_pGCHandle[indY] = GCHandle.Alloc(row, GCHandleType.Pinned);
				m_pArrayXBytePtr[indY] = (byte*)m_pGCHandle[indY].AddrOfPinnedObject();
				m_pArrayXSize[indY] = (uint)row.Length;
			}
		}

		public CManaged2DArrayToIntPtr(byte[,] _Array, uint _SizeY, uint _SizeX)
		{
			IniObject();
			if (_Array == null || _SizeY == 0)
				return;

			m_ArrayYSize = _SizeY;
			m_pGCHandle = new GCHandle[] { GCHandle.Alloc(_Array, GCHandleType.Pinned) };
			byte* pBase = (byte*)m_pGCHandle[0].AddrOfPinnedObject();
			m_pArrayXBytePtr = (byte**)CrtHeap.New((int)_SizeY * sizeof(byte*));
			m_pArrayXSize = (uint*)CrtHeap.New((int)_SizeY * sizeof(uint));
			for (uint indY = 0; indY < _SizeY; indY++)
			{
				// A rectangular array is stored row after row, so row indY starts indY * _SizeX
				// bytes past the base: with _SizeX 100, row 2 starts at byte 200.
				m_pArrayXBytePtr[indY] = pBase + indY * _SizeX;
				m_pArrayXSize[indY] = _SizeX;
			}
		}
	}
}
