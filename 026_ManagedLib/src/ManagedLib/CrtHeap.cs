using System;
using System.Runtime.InteropServices;

namespace ManagedLib
{
	// The C runtime heap (new/delete) of the former C++/CLI wrapper
	internal static unsafe class CrtHeap
	{
		public static void* New(int size)
		{
			return Marshal.AllocHGlobal(size).ToPointer();
		}

		public static void Delete(void* p)
		{
			Marshal.FreeHGlobal((IntPtr)p);
		}
	}
}
