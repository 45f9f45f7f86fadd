/*
 * Declares P/Invoke bindings into a native library that open, query, command and close a Dalsa
 * camera link and an Atmel link, each opened by port number.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace SYLELIN.SDOCT.Calibration.SpectrometerGUI
{
	class CameraDll
	{

		/// <summary>
		/// The library is loaded on the first call to any binding, so a missing DLL surfaces then
		/// as a DllNotFoundException.
		/// </summary>
		private const string dllName = "CameraDll.dll";
	    [DllImport(dllName, EntryPoint = "initDalsa")]
	    public static extern int initDalsa(int port);
        [DllImport(dllName, EntryPoint = "getStatusDalsa")]
	    public static extern int getStatusDalsa(StringBuilder buffer, int buf_size);
        [DllImport(dllName, EntryPoint = "sendCommandDalsa")]
        public static extern int sendCommandDalsa(StringBuilder buffer, int buf_size, StringBuilder command, int command_size);
        [DllImport(dllName, EntryPoint = "closeDalsa")]
	    public static extern int closeDalsa();

        [DllImport(dllName, EntryPoint = "initAtmel")]
        public static extern int initAtmel(int port);
        [DllImport(dllName, EntryPoint = "closeAtmel")]
        public static extern int closeAtmel();
	}

}
