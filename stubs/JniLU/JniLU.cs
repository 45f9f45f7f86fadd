// Stand-in for the native JniLU library (JNI glue that starts a Java VM and calls the Java NIM DICOM
// engine). Same entry points as the native DLL_* functions that ManagedLib.CManaged calls; the NIM
// itself is simulated by JniLUStandIn.NimEngine.
using System;
using System.Runtime.InteropServices;
using JniLUStandIn;

/// <summary>
/// DLL_create keeps a GCHandle to a NimEngine in the caller's object; DLL_execute copies the rows,
/// runs the engine and returns a handle to its native result, which the getters read until
/// DLL_destroyresult frees it; the thread calls do nothing and the error checks give fixed answers.
/// </summary>
public static unsafe class JniLU
{
	// The native object (CUnmanaged, 16 bytes) keeps a handle to its engine in its first 8 bytes.
	private static NimEngine Engine(void* p)
	{
		return (NimEngine)GCHandle.FromIntPtr(*(IntPtr*)p).Target;
	}

	private static NimResult Result(void* r)
	{
		return (NimResult)GCHandle.FromIntPtr((IntPtr)r).Target;
	}

	public static bool DLL_create(void* p, char* javaHome, char** args, uint count)
	{
		string[] vmArgs = new string[count];
		for (int i = 0; i < count; i++)
			vmArgs[i] = new string(args[i]);
		*(IntPtr*)p = GCHandle.ToIntPtr(GCHandle.Alloc(new NimEngine(new string(javaHome), vmArgs)));
		return true;
	}

	public static void DLL_destroy(void* p)
	{
		GCHandle.FromIntPtr(*(IntPtr*)p).Free();
		*(IntPtr*)p = IntPtr.Zero;
	}

	public static void* DLL_obtainthread(void* p) { return p; }
	public static void DLL_releasethread(void* p) { }
	public static bool DLL_init(void* p, void* t) { return Engine(p).Init(); }
	public static bool DLL_shutdown(void* p, void* t) { return Engine(p).Shutdown(); }
	public static void DLL_exit(void* p, void* t) { Engine(p).Shutdown(); }
	public static bool DLL_deleteLastErrorByMessage(void* p) { return true; }
	public static bool DLL_checkResultPointerIsValid(void* p, void* r) { return r != null; }
	public static bool DLL_checkHasJavaOutOfMemoryError(void* p, void* r) { return false; }

	public static void* DLL_execute(void* p, void* t, char* request, byte** rows, uint ySize, uint* xSizes)
	{
		byte[][] data = new byte[ySize][];
		for (int y = 0; y < ySize; y++)
		{
			data[y] = new byte[xSizes[y]];
			Marshal.Copy((IntPtr)rows[y], data[y], 0, data[y].Length);
		}
		NimResult result = Engine(p).Execute(new string(request), data);
		return (void*)GCHandle.ToIntPtr(GCHandle.Alloc(result.ToNative()));
	}

	public static void DLL_destroyresult(void* p, void* r)
	{
		if (r == null)
			return;
		Result(r).Free();
		GCHandle.FromIntPtr((IntPtr)r).Free();
	}

	public static char* DLL_getElementXmlInDataSylelinBinary(void* p, void* r) { return (char*)Result(r).NativeXml; }
	public static char* DLL_getElementErrorMessage(void* p, void* r) { return (char*)Result(r).NativeError; }
	public static char* DLL_getElementBinaryDataSubDirectory(void* p, void* r) { return (char*)Result(r).NativeSubdir; }
	public static int DLL_getElementErrorCode(void* p, void* r) { return Result(r).ErrorCode; }
	public static uint DLL_getDataSizeX(void* p, void* r) { return (uint)Result(r).NativeRows.Length; }
	public static uint DLL_getDataSizeXY(void* p, void* r, uint y) { return (uint)Result(r).BinaryData[y].Length; }

	public static byte* DLL_getBinaryDataX(void* p, void* r, uint y)
	{
		NimResult result = Result(r);
		return y < result.NativeRows.Length ? (byte*)result.NativeRows[y] : null;
	}
}
