/*
 * Opaque 16-byte block that native calls receive by pointer.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CUnmanaged
{
	private long m_opaque;
}
