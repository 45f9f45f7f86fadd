/*
 * Wraps the native camera library calls in LucamNative as static methods that turn each false,
 * zero or negative native result into a thrown exception, mostly a LucamException carrying the
 * camera handle so the per-camera last error can be reported. On top of the plain wrappers it adds
 * pseudo properties (frame rate, pixel format, lens aperture and an 8-bit black level), which
 * GetProperty, SetProperty, GetPropertyRange and GetPropertyDefault translate into format calls or
 * into IRIS and BLACK_LEVEL with unit conversion. SetCheck variants write a value and then read it
 * back against a tolerance. Camera enumeration, opening and closing all serialize on one shared
 * static lock object. Event notifications are served by one background thread, started on the
 * first registration, that waits on two control events plus one event per registration and runs
 * the caller's action when a camera event fires.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using Quabevel.Geometry;
using System.Threading;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;

namespace Quabevel.USB
{
    using static ExtensionMethods;
    public class api
    {
        #region API Extern Methods
        /// <summary>
        /// The handle overloads ask for the error recorded for that camera, while the parameterless
        /// ones ask for the library-wide last error. Wrappers that have no camera handle, such as
        /// CameraOpen(int) or the AVI preview calls, use the library-wide one. The string forms
        /// call Format() on the error code.
        /// </summary>
        public static LucamNative.LucamError LastError(IntPtr h) { return LucamNative.LucamGetLastErrorForCamera(h); }
        public static LucamNative.LucamError GetLastErrorForAPI() { return LucamNative.LucamGetLastError(); }
        public static string LastErrorString(IntPtr h) { return LucamNative.LucamGetLastErrorForCamera(h).Format(); }
        public static LucamNative.LucamError LastError() { return LucamNative.LucamGetLastError(); }
        public static string LastErrorString() { return LucamNative.LucamGetLastError().Format(); }
        /// <summary>
        /// Reads which external interface is in use for this camera handle; a false return becomes
        /// a LucamException for that handle.
        /// </summary>
        public static LucamNative.LucamExternalInterface QueryExternInterface(IntPtr hCamera)
        {
            if (!LucamNative.LucamQueryExternInterface(hCamera, out var e))
                throw new LucamException(hCamera, "LucamQueryExternInterface()");
            return e;
        }
        /// <summary>
        /// There is no camera handle to report here, so a false result becomes a plain Exception
        /// naming the native call rather than a LucamException.
        /// </summary>
        public static void SelectExternInterface(LucamNative.LucamExternalInterface externInterface)
        {
            if (!LucamNative.LucamSelectExternInterface(externInterface))
                throw new Exception("LucamSelectExternInterface()");
        }
        [Obsolete("This method has been deprecated. Use EnumCameras()")]
        public static LucamNative.LucamVersion[] GetCameras() { return EnumCameras(); }
        /// <summary>
        /// Returns the native count unchanged, including a negative value, which EnumCameras treats
        /// as failure.
        /// </summary>
        public static int NumCameras()
        {
            return LucamNative.LucamNumCameras();
        }
        /// <summary>
        /// Returns one LucamVersion per attached camera. This array order is the order
        /// CameraOpen(string) uses to derive camera numbers.
        /// </summary>
        public static LucamNative.LucamVersion[] EnumCameras()
        {
            // It is possible for cameras to appear/dissapear between these two calls, so loop until
            // (all of) the cameras fit into the array
            lock (apiLockRef)
            {
                // This runs under apiLockRef, the same lock CameraOpen and CameraClose take, so
                // enumeration through this class does not interleave with opening or closing.
                int n = LucamNative.LucamNumCameras();
                // A negative count is the native failure signal; zero passes this check.
                if (n < 0)
                    throw new Exception("Unable to enumerate cameras.");

                LucamNative.LucamVersion[] r;
                do
                {
                    // Each pass sizes the array to the count the previous call reported.
                    // LucamEnumCameras returns how many cameras exist now, so if one was added or
                    // removed in between, the lengths differ and the array is rebuilt at the new
                    // size. Example: 2 counted and 3 returned, so a 3-slot array is tried next.
                    r = new LucamNative.LucamVersion[n];
                    n = LucamNative.LucamEnumCameras(r, n);
                } while (n != r.Length);

                return r;
            }
        }
        /// <summary>
        /// Queries the camera's version block and throws on failure. GetSerialNumber and the
        /// obsolete GetDeviceId each make a fresh query and keep one field of it.
        /// </summary>
        public static LucamNative.LucamVersion GetVersion(IntPtr h)
        {
            if (!LucamNative.LucamQueryVersion(h, out var v))
                throw new LucamException(h, "QueryVersion (GetVersion)");
            return v;
        }
        public static uint GetSerialNumber(IntPtr h) { return GetVersion(h).SerialNumber; }
        [Obsolete("This method has been deprecated. Use GetCameraId()")]
        public static int GetDeviceId(IntPtr h) { return GetVersion(h).CameraId; }
        /// <summary>
        /// Only the success flag matters: the exposure value and flags read are discarded, and a
        /// false result is returned rather than thrown.
        /// </summary>
        public static bool IsCameraValid(IntPtr h)
        {
            // Because LucamQuery* functions do not return a valid status, use GetProperty to check validity.
            return LucamNative.LucamGetProperty(h, LucamNative.LucamProperty.EXPOSURE,
                                            out var v, out var f);
        }
        public static int GetCameraId(IntPtr hCamera)
        {
            int id;
            if (!LucamNative.LucamGetCameraId(hCamera, out id)) throw new LucamException(hCamera, "GetCameraId()");
            return id;
        }
        /// <summary>
        /// Determine if the camera supports exposure-centric images by trying SetProperty() with 
        /// an exposure value that is outside of range set by the frameTime.
        /// </summary>
        public static bool IsExposureCentric(IntPtr h)
        {
            // The starting exposure is saved here and written back after the probe, before the two
            // tests are compared.
            float startExposure = GetProperty(h, LucamNative.LucamProperty.EXPOSURE);
            // Exposure is dropped to 1 before the frame rate and the exposure range are read, so
            // both reads happen at that short exposure.
            SetProperty(h, LucamNative.LucamProperty.EXPOSURE, 1);
            // Frame time in ms is 1000 divided by the rate. At 30 fps that is about 33.3 ms, which
            // gives a test exposure of about 83.3 ms on the next line.
            var frameTime = (1 / GetFrameRate(h)) * 1000.0f; // frame time in ms
            var exposureTest = frameTime + 50.0f; // Something bigger than the framte time
            var range = GetPropertyRange(h, LucamNative.LucamProperty.EXPOSURE);
            // A rejected write is swallowed here; the read-back below decides whether the longer
            // exposure was accepted.
            try
            {
                SetProperty(h, LucamNative.LucamProperty.EXPOSURE, exposureTest);
            }
            catch { }
            float endExposure = GetProperty(h, LucamNative.LucamProperty.EXPOSURE);
            SetProperty(h, LucamNative.LucamProperty.EXPOSURE, startExposure);

            // These are two independent signs: p1 says the reported exposure maximum reaches more
            // than 50 ms past the frame time, and p2 says the camera actually kept the test value
            // to within 5%. If they disagree, the method throws rather than pick one.
            bool p1 = range.Max - frameTime > 50;
            bool p2 = Range.IsWithinPercentageOf(endExposure, exposureTest, 5);

            if (p1 != p2) throw new Exception("INTERNAL ERROR: IsExposureCentric test is contradictary");

            return p2;
        }
        /// <summary>
        /// Any color format other than MONO counts as color, both here and in IsColor.
        /// </summary>
        public static bool IsMonochrome(IntPtr h)
        {
            return GetPropertyColorFormat(h) == LucamNative.LucamColorFormat.MONO;
        }
        public static bool IsColor(IntPtr h)
        {
            return !IsMonochrome(h);
        }
        /// <summary>
        /// This is the core format reader. GetRoi, GetFrameRate, GetPixelFormat and the setters
        /// each issue their own LucamGetFormat and keep only the part they need.
        /// </summary>
        public static void GetFormat(IntPtr hCamera, out LucamNative.LucamFrameFormat format, out float frameRate)
        {
            if (!LucamNative.LucamGetFormat(hCamera, out format, out frameRate))
                throw new LucamException(hCamera, "GetFormat");
        }
        /// <summary>
        /// Convenience overloads over the three-output GetFormat: this one returns the format and
        /// outputs the rate, and the next one keeps only the format.
        /// </summary>
        public static LucamNative.LucamFrameFormat GetFormat(IntPtr hCamera, out float frameRate)
        {
            GetFormat(hCamera, out var m, out frameRate);
            return m;
        }
        public static LucamNative.LucamFrameFormat GetFormat(IntPtr h)
        {
            GetFormat(h, out var f, out var r);
            return f;
        }
        /// <summary>
        /// The trace line is written before the native call, and the same text becomes the
        /// exception message, so a failing format change appears in the trace with the requested
        /// values. The rate is narrowed from double to float for the native call.
        /// </summary>
        public static void SetFormat(IntPtr h, LucamNative.LucamFrameFormat format, double frameRate)
        {
            var dbgMsg = $"SetFormat 0x{h:X}: {format} {frameRate:F2} fps";
            Trace.WriteLine(dbgMsg);
            if (!LucamNative.LucamSetFormat(h, ref format, (float)frameRate))
                throw new LucamException(h, dbgMsg);
        }
        /// <summary>
        /// Returns the ROI held in the current frame format. GetResolution,
        /// OneShotAutoWhiteBalance, OneShotAutoExposure and OneShotAutoGain use its size as the
        /// full-frame width and height.
        /// </summary>
        public static Rectangle GetRoi(IntPtr h)
        {
            if (!LucamNative.LucamGetFormat(h, out var f, out var r))
                throw new LucamException(h, "GetFormat (GetROI)");
            return f.ROI;
        }
        /// <summary>
        /// This is the size of the current ROI, not the sensor maximum that GetMaxResolution reads.
        /// </summary>
        public static Size GetResolution(IntPtr h) { return GetRoi(h).Size; }
        public static void GetResolution(IntPtr h, out int width, out int height)
        {
            var r = GetRoi(h);
            width = r.Width;
            height = r.Height;
        }
        [Obsolete("Deprecated because there is no sensible default for the new framerate. Applications should use SetFormat() and explicitly set the desired framerate.")]
        public static void SetResolution(IntPtr h, int width, int height)
        {
            // Keeps the current pixel format and frame rate, and changes only the width and height
            // fields before writing the format back.
            if (!LucamNative.LucamGetFormat(h, out var f, out var r))
                throw new LucamException(h, "GetFormat (SetResolution)");

            f.Width = width;
            f.Height = height;

            SetFormat(h, f, r);
        }
        /// <summary>
        /// Only the rate from the current format is returned. IsExposureCentric and the trace line
        /// in StreamVideoControl depend on it.
        /// </summary>
        public static float GetFrameRate(IntPtr h)
        {
            if (!LucamNative.LucamGetFormat(h, out var f, out var r))
                throw new LucamException(h, "GetFormat (GetFrameRate)");
            return r;
        }
        /// <summary>
        /// Re-reads the current format and writes it back unchanged except for the rate. No lookup
        /// of supported rates happens here; SetClosestFrameRate does that.
        /// </summary>
        public static void SetFrameRate(IntPtr h, double frameRate)
        {
            if (!LucamNative.LucamGetFormat(h, out var f, out var r))
                throw new LucamException(h, "GetFormat (SetPixelFormat)");

            SetFormat(h, f, (float)frameRate);
        }
        public static void SetCheckFrameRate(IntPtr h, double frameRate)
        {
            // make sure we can successfully change the framerate
            SetFrameRate(h, (float)frameRate);
            // The rate is read back after setting it, and the method throws if it is not within 5%
            // as judged by Range.IsWithinPercentageOf. The new rate stays programmed either way.
            var f = GetFrameRate(h);
            if (!Range.IsWithinPercentageOf(f, frameRate, 5))
                throw new Exception("Programmed Framerate is not within 5% of target value " + frameRate + ", actual=" + f);
        }
        public static LucamNative.LucamPixelFormat GetPixelFormat(IntPtr h)
        {
            if (!LucamNative.LucamGetFormat(h, out var f, out var r))
                throw new LucamException(h, "GetFormat (GetPixelFormat)");
            return f.PixelFormat;
        }
        public static void SetPixelFormat(IntPtr h, LucamNative.LucamPixelFormat pixelFormat)
        {
            if (!LucamNative.LucamGetFormat(h, out var fmt, out var rate))
                throw new LucamException(h, "GetFormat (SetPixelFormat)");

            // The format is written only when the pixel format actually changes. This skips a
            // SetFormat call, and its trace line, when the camera already uses the requested
            // format.
            if (fmt.PixelFormat != pixelFormat)
            {
                fmt.PixelFormat = pixelFormat;
                SetFormat(h, fmt, rate);
            }
        }
        /// <summary>
        /// This is the bit depth the sensor produces, as opposed to the storage width of the pixel
        /// format. The Lsb and black-level conversions use it.
        /// </summary>
        public static int GetTruePixelDepth(IntPtr h)
        {
            int r;
            if (!LucamNative.LucamGetTruePixelDepth(h, out r))
                throw new LucamException(h, "GetTruePixelDepth");
            return r;
        }
        /// <summary>
        /// Scale factor between the sensor's true depth and 8 bits, computed as 2 to the power
        /// (depth minus 8). A 12-bit sensor gives 16 and an 8-bit one gives 1. It converts the
        /// pseudo 8-bit black level to and from BLACK_LEVEL.
        /// </summary>
        internal static int GetTruePixelDepthTo8(IntPtr h)
        { return (int)Math.Pow(2, GetTruePixelDepth(h) - 8); }
        /// <summary>
        /// Bits and bytes per pixel come from the current pixel format through its extension
        /// methods, so each call reads the format again.
        /// </summary>
        public static int GetPixelFormatBitsPerPixel(IntPtr h)
        {
            return GetPixelFormat(h).GetBitsPerPixel();
        }
        public static int GetPixelFormatBytesPerPixel(IntPtr h)
        {
            return GetPixelFormat(h).GetBytesPerPixel();
        }
        [Obsolete("Use pf.GetBitsPerPixel() or GetPixelFormatBitsPerPixel()")]
        public static int GetBpp(LucamNative.LucamPixelFormat pf) { return pf.GetBitsPerPixel(); }
        /// <summary>
        /// Bytes for one frame in the current format are width times height times bytes per pixel.
        /// For example, 1280 x 1024 at 2 bytes per pixel gives 2,621,440.
        /// </summary>
        public static int GetPixelFormatImageSize(IntPtr h)
        {
            var fmt = GetFormat(h);
            return fmt.Width * fmt.Height * fmt.PixelFormat.GetBytesPerPixel();
        }
        [Obsolete("Use GetPixelFormatImageSize()")]
        public static int GetImageSize(IntPtr h) { return GetPixelFormatImageSize(h); }
        /// <summary>
        /// Position of the lowest valid bit. It is 0 for 8-bit formats; otherwise it counts the
        /// unused low bits, so a 16-bit format carrying 12 true bits gives 16 - 12 = 4.
        /// </summary>
        public static int GetPixelFormatLsb(IntPtr h)
        {
            var bpp = GetPixelFormatBitsPerPixel(h);
            return bpp == 8 ? 0 : bpp - GetTruePixelDepth(h);
        }
        /// <summary>
        /// The top valid bit is bit 7 for 8-bit formats and bit 15 for any other width.
        /// </summary>
        public static int GetPixelFormatMsb(IntPtr h)
        {
            return GetPixelFormatBitsPerPixel(h) == 8 ? 7 : 15;
        }
        /// <summary>
        /// The ConvertFrameTo* family forwards the buffers, frame size, source pixel format and
        /// conversion parameters to the native converter, and throws LucamException on a false
        /// result. No buffer is allocated or size-checked here, because the caller supplies dst.
        /// Each Size overload just unpacks Width and Height into the int overload.
        /// </summary>
        public static void ConvertFrameToRgb24(IntPtr hCamera, byte[] dst, byte[] src, int width, int height, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            if (!LucamNative.LucamConvertFrameToRgb24(hCamera, dst, src, width, height, pf, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToRgb24()");
        }
        public static void ConvertFrameToRgb24(IntPtr hCamera, byte[] dst, byte[] src, Size frameSize, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            ConvertFrameToRgb24(hCamera, dst, src, frameSize.Width, frameSize.Height, pf, parms);
        }
        public static void ConvertFrameToRgb24(IntPtr hCamera, byte[] dst, ushort[] src, int width, int height, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            if (!LucamNative.LucamConvertFrameToRgb24(hCamera, dst, src, width, height, pf, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToRgb24()");
        }
        public static void ConvertFrameToRgb24(IntPtr hCamera, byte[] dst, ushort[] src, Size frameSize, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            ConvertFrameToRgb24(hCamera, dst, src, frameSize.Width, frameSize.Height, pf, parms);
        }
        public static void ConvertFrameToRgb32(IntPtr hCamera, byte[] dst, byte[] src, int width, int height, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            if (!LucamNative.LucamConvertFrameToRgb32(hCamera, dst, src, width, height, pf, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToRgb32()");
        }
        public static void ConvertFrameToRgb32(IntPtr hCamera, byte[] dst, byte[] src, Size frameSize, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            ConvertFrameToRgb32(hCamera, dst, src, frameSize.Width, frameSize.Height, pf, parms);
        }
        public static void ConvertFrameToRgb32(IntPtr hCamera, byte[] dst, ushort[] src, int width, int height, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            if (!LucamNative.LucamConvertFrameToRgb32(hCamera, dst, src, width, height, pf, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToRgb32()");
        }
        public static void ConvertFrameToRgb32(IntPtr hCamera, byte[] dst, ushort[] src, Size frameSize, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            ConvertFrameToRgb32(hCamera, dst, src, frameSize.Width, frameSize.Height, pf, parms);
        }
        /// <summary>
        /// The pointer variants hand unmanaged addresses straight to the native call, and nothing
        /// is pinned or copied here. The Size form below calls the native function directly, with
        /// the same effect as forwarding.
        /// </summary>
        public static void ConvertFrameToRgb32(IntPtr hCamera, IntPtr dst, IntPtr src, int width, int height, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            if (!LucamNative.LucamConvertFrameToRgb32(hCamera, dst, src, width, height, pf, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToRgb32()");
        }
        public static void ConvertFrameToRgb32(IntPtr hCamera, IntPtr dst, IntPtr src, Size frameSize, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            if (!LucamNative.LucamConvertFrameToRgb32(hCamera, dst, src, frameSize.Width, frameSize.Height, pf, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToRgb32()");
        }
        public static void ConvertFrameToRgb48(IntPtr hCamera, byte[] dst, byte[] src, int width, int height, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            if (!LucamNative.LucamConvertFrameToRgb48(hCamera, dst, src, width, height, pf, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToRgb48()");
        }
        public static void ConvertFrameToRgb48(IntPtr hCamera, byte[] dst, ushort[] src, int width, int height, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            if (!LucamNative.LucamConvertFrameToRgb48(hCamera, dst, src, width, height, pf, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToRgb48()");
        }
        public static void ConvertFrameToRgb48(IntPtr hCamera, byte[] dst, byte[] src, Size frameSize, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            ConvertFrameToRgb48(hCamera, dst, src, frameSize.Width, frameSize.Height, pf, parms);
        }
        public static void ConvertFrameToRgb48(IntPtr hCamera, byte[] dst, ushort[] src, Size frameSize, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            ConvertFrameToRgb48(hCamera, dst, src, frameSize.Width, frameSize.Height, pf, parms);
        }
        public static void ConvertFrameToGreyscale8(IntPtr hCamera, byte[] dst, byte[] src, int width, int height, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            if (!LucamNative.LucamConvertFrameToGreyscale8(hCamera, dst, src, width, height, pf, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToGreyscale8()");
        }
        public static void ConvertFrameToGreyscale8(IntPtr hCamera, byte[] dst, byte[] src, Size frameSize, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            ConvertFrameToGreyscale8(hCamera, dst, src, frameSize.Width, frameSize.Height, pf, parms);
        }
        public static void ConvertFrameToGreyscale8(IntPtr hCamera, byte[] dst, ushort[] src, int width, int height, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            if (!LucamNative.LucamConvertFrameToGreyscale8(hCamera, dst, src, width, height, pf, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToGreyscale8()");
        }
        public static void ConvertFrameToGreyscale8(IntPtr hCamera, byte[] dst, ushort[] src, Size frameSize, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            ConvertFrameToGreyscale8(hCamera, dst, src, frameSize.Width, frameSize.Height, pf, parms);
        }
        public static void ConvertFrameToGreyscale16(IntPtr hCamera, byte[] dst, byte[] src, int width, int height, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            if (!LucamNative.LucamConvertFrameToGreyscale16(hCamera, dst, src, width, height, pf, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToGreyscale16(byte[])");
        }
        public static void ConvertFrameToGreyscale16(IntPtr hCamera, byte[] dst, byte[] src, Size frameSize, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            ConvertFrameToGreyscale16(hCamera, dst, src, frameSize.Width, frameSize.Height, pf, parms);
        }
        public static void ConvertFrameToGreyscale16(IntPtr hCamera, byte[] dst, ushort[] src, int width, int height, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            if (!LucamNative.LucamConvertFrameToGreyscale16(hCamera, dst, src, width, height, pf, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToGreyscale16(byte[])");
        }
        public static void ConvertFrameToGreyscale16(IntPtr hCamera, byte[] dst, ushort[] src, Size frameSize, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            ConvertFrameToGreyscale16(hCamera, dst, src, frameSize.Width, frameSize.Height, pf, parms);
        }
        public static void ConvertFrameToGreyscale16(IntPtr hCamera, ushort[] dst, ushort[] src, int width, int height, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            if (!LucamNative.LucamConvertFrameToGreyscale16(hCamera, dst, src, width, height, pf, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToGreyscale16(ushort[])");
        }
        public static void ConvertFrameToGreyscale16(IntPtr hCamera, ushort[] dst, ushort[] src, Size frameSize, LucamNative.LucamPixelFormat pf, LucamNative.LucamConversion parms)
        {
            ConvertFrameToGreyscale16(hCamera, dst, src, frameSize.Width, frameSize.Height, pf, parms);
        }
        /// <summary>
        /// The Ex converters describe the source with a LucamImageFormat instead of width, height
        /// and pixel format. That image format is a value type taken by value, so anything the
        /// native call writes back through ref stays in this local copy and does not reach the
        /// caller.
        /// </summary>
        public static void ConvertFrameToRgb24Ex(IntPtr hCamera, byte[] dst, byte[] src, LucamNative.LucamImageFormat ifmt, LucamNative.LucamConversionParams parms)
        {
            if (!LucamNative.LucamConvertFrameToRgb24Ex(hCamera, dst, src, ref ifmt, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToRgb24Ex()");
        }
        public static void ConvertFrameToRgb32Ex(IntPtr hCamera, byte[] dst, byte[] src, LucamNative.LucamImageFormat ifmt, LucamNative.LucamConversionParams parms)
        {
            if (!LucamNative.LucamConvertFrameToRgb32Ex(hCamera, dst, src, ref ifmt, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToRgb32Ex()");
        }
        public static void ConvertFrameToRgb48Ex(IntPtr hCamera, byte[] dst, byte[] src, LucamNative.LucamImageFormat ifmt, LucamNative.LucamConversionParams parms)
        {
            if (!LucamNative.LucamConvertFrameToRgb48Ex(hCamera, dst, src, ref ifmt, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToRgb48Ex()");
        }
        public static void ConvertFrameToGreyscale8Ex(IntPtr hCamera, byte[] dst, byte[] src, LucamNative.LucamImageFormat ifmt, LucamNative.LucamConversionParams parms)
        {
            if (!LucamNative.LucamConvertFrameToGreyscale8Ex(hCamera, dst, src, ref ifmt, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToGreyscale8Ex()");
        }
        public static void ConvertFrameToGreyscale16Ex(IntPtr hCamera, byte[] dst, byte[] src, LucamNative.LucamImageFormat ifmt, LucamNative.LucamConversionParams parms)
        {
            if (!LucamNative.LucamConvertFrameToGreyscale16Ex(hCamera, dst, src, ref ifmt, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToGreyscale16Ex(byte[])");
        }
        public static void ConvertFrameToGreyscale16Ex(IntPtr hCamera, ushort[] dst, ushort[] src, LucamNative.LucamImageFormat ifmt, LucamNative.LucamConversionParams parms)
        {
            if (!LucamNative.LucamConvertFrameToGreyscale16Ex(hCamera, dst, src, ref ifmt, ref parms))
                throw new LucamException(hCamera, "LucamConvertFrameToGreyscale16Ex(ushort[])");
        }
        /// <summary>
        /// The structure's Size field is set to its own byte size before the call so the native
        /// side receives it. Taking sizeof of the struct is what makes the method unsafe.
        /// </summary>
        public static unsafe LucamNative.LucamImageFormat GetImageFormat(IntPtr h)
        {
            var imf = default(LucamNative.LucamImageFormat);
            imf.Size = sizeof(LucamNative.LucamImageFormat);
            if (!LucamNative.LucamGetVideoImageFormat(h, ref imf))
                throw new LucamException(h, "GetImageFormat");
            return imf;
        }
        /// <summary>
        /// Measures intensity over the given rectangle of a frame already held in data. The outputs
        /// are the overall value and separate red, two green and blue values; the overloads that
        /// return a float keep only the overall intensity.
        /// </summary>
        public static void GetImageIntensity(IntPtr hCamera, byte[] data, LucamNative.LucamImageFormat pImageFormat, int x, int y, int width, int height, out float pIntensity, out float pRedIntensity, out float pGreen1Intensity, out float pGreen2Intensity, out float pBlueIntensity)
        {
            if (!LucamNative.LucamGetImageIntensity(hCamera, data, ref pImageFormat, x, y, width, height, out pIntensity, out pRedIntensity, out pGreen1Intensity, out pGreen2Intensity, out pBlueIntensity))
                throw new LucamException(hCamera, "LucamGetImageIntensity()");
        }
        public static float GetImageIntensity(IntPtr hCamera, byte[] data, LucamNative.LucamImageFormat pImageFormat, int x, int y, int width, int height)
        {
            GetImageIntensity(hCamera, data, pImageFormat, x, y, width, height, out var pIntensity, out var pRedIntensity, out var pGreen1Intensity, out var pGreen2Intensity, out var pBlueIntensity);
            return pIntensity;
        }
        public static void GetImageIntensity(IntPtr hCamera, byte[] data, LucamNative.LucamImageFormat pImageFormat, Rectangle roi, out float pIntensity, out float pRedIntensity, out float pGreen1Intensity, out float pGreen2Intensity, out float pBlueIntensity)
        {
            GetImageIntensity(hCamera, data, pImageFormat, roi.X, roi.Y, roi.Width, roi.Height, out pIntensity, out pRedIntensity, out pGreen1Intensity, out pGreen2Intensity, out pBlueIntensity);
        }
        public static float GetImageIntensity(IntPtr hCamera, byte[] data, LucamNative.LucamImageFormat pImageFormat, Rectangle roi)
        {
            GetImageIntensity(hCamera, data, pImageFormat, roi.X, roi.Y, roi.Width, roi.Height, out var pIntensity, out var pRedIntensity, out var pGreen1Intensity, out var pGreen2Intensity, out var pBlueIntensity);
            return pIntensity;
        }
        public static float[] GetFrameRates(IntPtr h)
        {
            // The first call passes a zero count and a null buffer to learn how many rates exist.
            // Zero rates is treated as failure.
            int n = LucamNative.LucamEnumAvailableFrameRates(h, 0, (IntPtr)0);
            if (n == 0)
                throw new LucamException(h, "Unable to enumerate frame rates (GetFrameRates)");

            var r = new float[n];
            // The second call fills the array. Unlike EnumCameras there is no retry, so a count
            // change between the two calls throws.
            var r2 = LucamNative.LucamEnumAvailableFrameRates(h, n, r);
            if (n != r2)
                throw new Exception("Frame rate enumeration discrepancy");

            return r;
        }
        /// <summary>
        /// Picks the entry nearest to target, starting from the last entry and replacing it only
        /// with a strictly closer one. Rates {10, 20} with target 15 return 20, because 10 only
        /// ties the seed. Rates {10, 20, 30} with target 15 return 10, because 10 beats 30 and 20
        /// only ties 10. An empty array throws IndexOutOfRangeException on the seed read.
        /// </summary>
        public static float FindClosestFrameRate(float[] frameRates, double target)
        {
            float minError = frameRates[frameRates.Length - 1];
            foreach (var fr in frameRates)
            {
                float r = (float)fr;
                if (Math.Abs(r - target) < Math.Abs(minError - target))
                    minError = r;
            }
            return minError;
        }
        /// <summary>
        /// Enumerates the camera's rates and returns the nearest one without changing anything on
        /// the camera.
        /// </summary>
        public static float GetClosestFrameRate(IntPtr hCamera, double target)
        {
            return FindClosestFrameRate(GetFrameRates(hCamera), target);
        }
        /// <summary>
        /// Set the frame rate to the supported frame rate closest to the supplied target frame rate.
        /// </summary>
        /// <param name="target">The requested frame rate (fps)</param>
        /// <returns>The chosen frame rate.</returns>
        public static float SetClosestFrameRate(IntPtr hCamera, double target)
        {
            // The chosen rate is an element of the enumerated list, so it is one the camera
            // reports as available.
            float rate = GetClosestFrameRate(hCamera, target);

            // Not all cameras will change frame rates while streaming
            // e.g. DR2 headend with DR2 camera
            float currentRate = 0;
            if (!LucamNative.LucamGetFormat(hCamera, out var fmt, out currentRate))
                throw new LucamException(hCamera, "GetFormat (SetClosestFrameRate)");
            // This is an exact float comparison. When the current rate already equals the chosen
            // one, no format write or re-read happens.
            if (currentRate != rate)
            {
                SetFormat(hCamera, fmt, rate);
                // Read the info again to make sure the frame rate was set correctly
                if (!LucamNative.LucamGetFormat(hCamera, out fmt, out currentRate))
                    throw new LucamException(hCamera, "GetFormat (SetClosestFrameRate)");
                // The check after the write allows 1%, tighter than the 5% in SetCheckFrameRate.
                // The value returned is the chosen list rate, not the re-read one.
                const int percentage = 1;
                if (!Range.IsWithinPercentageOf(currentRate, rate, percentage))
                    throw new Exception("Framerate is not within " + percentage + "% of target value " + rate + ", actual=" + currentRate);
            }

            return rate;
        }
        /// <summary>
        /// Maximum and minimum are found as the rates closest to 1000 and 0 fps, which gives the
        /// highest and lowest listed rate when all rates lie between those two targets. The Set
        /// forms also write the rate; the Get forms only enumerate.
        /// </summary>
        public static float SetMaximumFramerate(IntPtr h) { return SetClosestFrameRate(h, 1000.0); }
        public static float GetMaximumFramerate(IntPtr h) { return FindClosestFrameRate(GetFrameRates(h), 1000.0); }
        public static float SetMinimumFramerate(IntPtr h) { return SetClosestFrameRate(h, 0.0); }
        public static float GetMinimumFramerate(IntPtr h) { return FindClosestFrameRate(GetFrameRates(h), 0.0); }
        /// <summary>
        /// Maps the two pseudo properties that sit on a real camera property to that property: lens
        /// aperture to IRIS and the 8-bit black level to BLACK_LEVEL. Every other property,
        /// including the pseudo frame rate and pixel format, is returned unchanged.
        /// </summary>
        private static LucamNative.LucamProperty getBaseProperty(LucamNative.LucamProperty p)
        {
            var baseProp = p;
            if (p == LucamNative.LucamProperty.PSEUDO_LENS_APERTURE) baseProp = LucamNative.LucamProperty.IRIS;
            else if (p == LucamNative.LucamProperty.PSEUDO_BLACK_LEVEL8) baseProp = LucamNative.LucamProperty.BLACK_LEVEL;
            return baseProp;
        }
        public static float GetProperty(IntPtr h, LucamNative.LucamProperty p, out LucamNative.LucamPropertyFlag flags)
        {
            // Flags start as NONE, so the pseudo frame rate and pixel format paths, which never
            // call LucamGetProperty, report no flags.
            flags = LucamNative.LucamPropertyFlag.NONE;

            // The pseudo frame rate and pixel format come from the frame format. The pixel format
            // is returned as its numeric enum code cast to float.
            if (p == LucamNative.LucamProperty.PSEUDO_FRAME_RATE)
                return GetFrameRate(h);
            if (p == LucamNative.LucamProperty.PSEUDO_PIXEL_FORMAT)
                return (float)GetPixelFormat(h);

            float v;
            var baseProp = getBaseProperty(p);
            // Reads the base property, so a pseudo aperture read gets IRIS together with IRIS's
            // flags.
            if (!LucamNative.LucamGetProperty(h, baseProp, out v, out flags))
                throw new LucamException(h, "GetProperty (" + p + ")");

            // An IRIS reading becomes an aperture through GetAperture; for example, 25 becomes 2.
            if (p == LucamNative.LucamProperty.PSEUDO_LENS_APERTURE) return GetAperture(v);
            // BLACK_LEVEL is read again through the two-argument GetProperty and divided by the
            // 8-bit scale, so 64 on a 12-bit sensor becomes 4. The flags returned are those of the
            // first read.
            if (p == LucamNative.LucamProperty.PSEUDO_BLACK_LEVEL8) return GetProperty(h, LucamNative.LucamProperty.BLACK_LEVEL) / GetTruePixelDepthTo8(h);

            return v;
        }
        public static float GetProperty(IntPtr h, LucamNative.LucamProperty p)
        {
            return GetProperty(h, p, out var flags);
        }
        /// <summary>
        /// Probes by reading: any exception, not just an unsupported property, gives false.
        /// </summary>
        [Obsolete("Use IsSupportedProperty()")]
        public static bool CanGetProperty(IntPtr h, LucamNative.LucamProperty p)
        {
            try
            {
                GetProperty(h, p, out var flags);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// The pseudo frame rate and pixel format count as supported on every camera. Other
        /// properties are supported when the native read of their base property succeeds, and a
        /// failed read returns false instead of throwing.
        /// </summary>
        public static bool IsSupportedProperty(IntPtr h, LucamNative.LucamProperty p)
        {
            if (p.In(LucamNative.LucamProperty.PSEUDO_FRAME_RATE, LucamNative.LucamProperty.PSEUDO_PIXEL_FORMAT))
                return true;

            var baseProp = getBaseProperty(p);
            return LucamNative.LucamGetProperty(h, baseProp, out var val, out var flags);
        }
        /// <remarks>
        /// Though less definitive, this technique avoids the cost of enabling snapshots on the camera.
        /// </remarks>
        public static bool IsSettableProperty(IntPtr h, LucamNative.LucamProperty p)
        {
            if (p.In(LucamNative.LucamProperty.PSEUDO_FRAME_RATE, LucamNative.LucamProperty.PSEUDO_PIXEL_FORMAT))
                return true;

            // Writes the current raw value of the base property back with its current flags; a
            // successful native write means the property is settable. The write does happen, but
            // with the value and flags already in place. The GetProperty call throws, rather than
            // returning false, when the property cannot be read.
            var baseProp = getBaseProperty(p);
            var v = GetProperty(h, baseProp);
            var f = GetPropertyFlags(h, p);

            return LucamNative.LucamSetProperty(h, baseProp, v, f);
        }
        /// <summary>
        /// Tests by actually writing v with the current flags. On success the new value stays
        /// programmed on the camera, and any exception, whatever its cause, yields false.
        /// </summary>
        public static bool IsSettablePropertyValue(IntPtr h, LucamNative.LucamProperty p, IConvertible v)
        {
            try
            {
                SetProperty(h, p, v);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Reads p when the camera supports it; otherwise returns defaultValue converted to float,
        /// or 0 when it is null. StreamVideoControl and EnableFastFrames use this so their log
        /// lines still work on cameras without a clock speed or tap configuration property.
        /// </summary>
        public static float GetSupportedProperty(IntPtr h, LucamNative.LucamProperty p, IConvertible defaultValue = null)
        {
            float result = defaultValue == null ? 0 : Convert.ToSingle(defaultValue);
            return IsSupportedProperty(h, p) ? GetProperty(h, p) : result;
        }
        /// <summary>
        /// The cast truncates the float value toward zero.
        /// </summary>
        public static int GetIntegerProperty(IntPtr h, LucamNative.LucamProperty p) { return (int)GetProperty(h, p); }
        /// <summary>
        /// Reports the USE flag of the property, not its value.
        /// </summary>
        public static bool GetBooleanProperty(IntPtr h, LucamNative.LucamProperty p) { return CheckPropertyFlagsOn(h, p, LucamNative.LucamPropertyFlag.USE); }
        public static void SetProperty(IntPtr h, LucamNative.LucamProperty p, IConvertible v, LucamNative.LucamPropertyFlag f)
        {
            // A flag enum is IConvertible too and would otherwise be written as a number, so it is
            // rejected here; flags are changed through SetPropertyFlags.
            if (v is LucamNative.LucamPropertyFlag) throw new ArgumentException("To set a flag, use SetPropertyFlags");

            var val = Convert.ToSingle(v);
            // For the pseudo frame rate the flags argument is ignored. A value of 0 selects the
            // slowest listed rate and float.MaxValue the fastest. Any other value goes to
            // SetFrameRate as is, without snapping to a listed rate.
            if (p == LucamNative.LucamProperty.PSEUDO_FRAME_RATE)
            {
                if (val == 0) SetMinimumFramerate(h);
                else if (val == float.MaxValue) SetMaximumFramerate(h);
                else SetFrameRate(h, val);
                return;
            }
            if (p == LucamNative.LucamProperty.PSEUDO_PIXEL_FORMAT)
            {
                // The value is the pixel format's numeric code, the same form GetProperty returns,
                // and it is cast back to the enum.
                SetPixelFormat(h, (LucamNative.LucamPixelFormat)val);
                return;
            }

            // The log text is also the exception message, so a failed write reports the property,
            // the value as given and the flags.
            var dbgMsg = $"SetProperty 0x{h:X}: {p} {v} flags {f.Format()}";
            DebugLog.WriteLine(DebugContexts.ApiSetProperty, dbgMsg);

            float theValue = val;
            LucamNative.LucamProperty theProp = p;

            // Converts a pseudo value into the base property's unit, the inverse of GetProperty.
            // Aperture 2 becomes IRIS 100 / 2^2 = 25, and an 8-bit black level of 4 on a 12-bit
            // sensor becomes 4 x 16 = 64.
            if (p == LucamNative.LucamProperty.PSEUDO_LENS_APERTURE)
            {
                theValue = GetIris(val);
                theProp = LucamNative.LucamProperty.IRIS;
            }
            else if (p == LucamNative.LucamProperty.PSEUDO_BLACK_LEVEL8)
            {
                theValue = val * GetTruePixelDepthTo8(h);
                theProp = LucamNative.LucamProperty.BLACK_LEVEL;
            }

            if (!LucamNative.LucamSetProperty(h, theProp, theValue, f))
                throw new LucamException(h, dbgMsg);
        }
        /// <summary>
        /// Reads the property's current flags first and passes them along, so only the value
        /// changes.
        /// </summary>
        public static void SetProperty(IntPtr h, LucamNative.LucamProperty p, IConvertible v)
        {
            SetProperty(h, p, v, GetPropertyFlags(h, p));
        }
        /// <summary>
        /// The following is a list of properties that have to be integer values.
        /// </summary>
        static LucamNative.LucamProperty[] integerProperties = {
            LucamNative.LucamProperty.SNAPSHOT_CLOCK_SPEED,
            LucamNative.LucamProperty.TRIGGER,
            LucamNative.LucamProperty.STROBE_PIN,
            LucamNative.LucamProperty.BLACK_LEVEL,
            LucamNative.LucamProperty.DEMOSAICING_METHOD,
            LucamNative.LucamProperty.CORRECTION_MATRIX,
            LucamNative.LucamProperty.FLIPPING,
        };
        private static float checkPropertyValue(IntPtr h, LucamNative.LucamProperty p, IConvertible v, double percentage)
        {
            // When the camera is streaming, one frame is pulled through TakeVideo with a null
            // buffer, so the value is read back only after a frame captured after the write.
            if (IsStreaming(h)) TakeVideo(h);

            float valueSet = Convert.ToSingle(v);
            float propValue = GetProperty(h, p);
            // Enum values and properties in integerProperties must read back exactly. Other values
            // are compared with Range.IsWithinPercentageOf, and a negative percentage turns that
            // check off, so the method then only returns the read-back value.
            if (v.GetType().IsEnum || integerProperties.Contains(p))
            {
                if (valueSet != propValue)
                    throw new Exception("Programmed Property(" + p + ") doesn't match target value " + v + ", actual=" + propValue);
            }
            else if (percentage >= 0 && !Range.IsWithinPercentageOf(propValue, valueSet, percentage))
                throw new Exception("Programmed Property(" + p + ") is not within " + percentage + "% of target value " + v + ", actual=" + propValue);

            // Returns the value the camera reports, which can differ from the requested one within
            // the tolerance.
            return propValue;
        }
        /// <summary>
        /// The full flag set must equal flags exactly, so an extra flag the camera turned on also
        /// fails.
        /// </summary>
        private static void checkPropertyFlags(IntPtr h, LucamNative.LucamProperty p, LucamNative.LucamPropertyFlag flags)
        {
            var f = GetPropertyFlags(h, p);
            if (f != flags)
                throw new Exception(string.Format("Property {0} flags {1:X} not set properly {2:X}", p.ToString(), f, flags));
        }
        /// <summary>
        /// Writes with the given flags and then checks the read-back value. Flags are not verified
        /// here, unlike in SetCheckPropertyAndFlags.
        /// </summary>
        public static float SetCheckProperty(IntPtr h, LucamNative.LucamProperty p, IConvertible v, LucamNative.LucamPropertyFlag f, double percentage = 5)
        {
            SetProperty(h, p, v, f);
            return checkPropertyValue(h, p, v, percentage);
        }
        public static float SetCheckProperty(IntPtr h, LucamNative.LucamProperty p, IConvertible v, double percentage = 5)
        {
            SetProperty(h, p, v);
            return checkPropertyValue(h, p, v, percentage);
        }
        /// <summary>
        /// The value is checked first, then the flags, so a value mismatch throws before the flags
        /// are looked at.
        /// </summary>
        public static float SetCheckPropertyAndFlags(IntPtr h, LucamNative.LucamProperty p, IConvertible v, LucamNative.LucamPropertyFlag f, double percentage = 5)
        {
            SetProperty(h, p, v, f);
            var r = checkPropertyValue(h, p, v, percentage);
            checkPropertyFlags(h, p, f);
            return r;
        }
        /// <summary>
        /// Reads the property only for its flags and masks them with f; with the default mask all,
        /// every flag bit is kept.
        /// </summary>
        public static LucamNative.LucamPropertyFlag GetPropertyFlags(IntPtr h, LucamNative.LucamProperty p,
                                                             LucamNative.LucamPropertyFlag f = LucamNative.LucamPropertyFlag.all)
        {
            GetProperty(h, p, out var fl);
            return fl & f;
        }
        /// <summary>
        /// Replaces the whole flag set while writing back the current value. For pseudo properties
        /// the value read is already converted (aperture, 8-bit black level), and SetProperty
        /// converts it back, so the base value itself does not change.
        /// </summary>
        public static void SetPropertyFlags(IntPtr h, LucamNative.LucamProperty p, LucamNative.LucamPropertyFlag flags)
        {
            SetProperty(h, p, GetProperty(h, p), flags);
        }
        public static void SetCheckPropertyFlags(IntPtr h, LucamNative.LucamProperty p, LucamNative.LucamPropertyFlag flags)
        {
            SetPropertyFlags(h, p, flags);
            checkPropertyFlags(h, p, flags);
        }
        /// <summary>
        /// Turns on or off only the bits in f, leaves the other flags as they were, and writes the
        /// current value back with them.
        /// </summary>
        public static void SetPropertyFlags(IntPtr h, LucamNative.LucamProperty p, LucamNative.LucamPropertyFlag f, bool state)
        {
            LucamNative.LucamPropertyFlag flags;
            var valueGot = GetProperty(h, p, out flags);
            if (state) flags |= f;
            else flags &= ~f;

            SetProperty(h, p, valueGot, flags);
        }
        /// <summary>
        /// Makes the same flag edit as SetPropertyFlags, but verifies through SetCheckProperty with
        /// 5%, which checks the read-back value rather than the flags.
        /// </summary>
        public static void SetCheckPropertyFlags(IntPtr h, LucamNative.LucamProperty p, LucamNative.LucamPropertyFlag f, bool state)
        {
            LucamNative.LucamPropertyFlag flags;
            var valueGot = GetProperty(h, p, out flags);
            if (state) flags |= f;
            else flags &= ~f;

            SetCheckProperty(h, p, valueGot, flags, 5);
        }
        /// <summary>
        /// A LucamPropertyFlag third argument selects this overload over the IConvertible one, so
        /// this path verifies the flags exactly through SetCheckPropertyFlags.
        /// </summary>
        public static void SetCheckProperty(IntPtr h, LucamNative.LucamProperty p, LucamNative.LucamPropertyFlag flags)
        {
            SetCheckPropertyFlags(h, p, flags);
        }
        /// <summary>
        /// Clears the bits in f and keeps the rest; SetPropertyFlagsOn below sets them instead. The
        /// Check variants of both verify the value afterwards, not the flags.
        /// </summary>
        public static void SetPropertyFlagsOff(IntPtr h, LucamNative.LucamProperty p, LucamNative.LucamPropertyFlag f)
        {
            LucamNative.LucamPropertyFlag flags;
            var valueGot = GetProperty(h, p, out flags);
            SetProperty(h, p, valueGot, flags & ~f);
        }
        public static void SetCheckPropertyFlagsOff(IntPtr h, LucamNative.LucamProperty p, LucamNative.LucamPropertyFlag f)
        {
            LucamNative.LucamPropertyFlag flags;
            var valueGot = GetProperty(h, p, out flags);
            SetCheckProperty(h, p, valueGot, flags & ~f, 5);
        }
        public static void SetPropertyFlagsOn(IntPtr h, LucamNative.LucamProperty p, LucamNative.LucamPropertyFlag f)
        {
            LucamNative.LucamPropertyFlag flags;
            var valueGot = GetProperty(h, p, out flags);
            SetProperty(h, p, valueGot, flags | f);
        }
        public static void SetCheckPropertyFlagsOn(IntPtr h, LucamNative.LucamProperty p, LucamNative.LucamPropertyFlag f)
        {
            LucamNative.LucamPropertyFlag flags;
            var valueGot = GetProperty(h, p, out flags);
            SetCheckProperty(h, p, valueGot, flags | f, 5);
        }
        /// <summary>
        /// True only when every bit of f is set. With f = A | B and only A set, both this and
        /// CheckPropertyFlagsOff return false.
        /// </summary>
        public static bool CheckPropertyFlagsOn(IntPtr h, LucamNative.LucamProperty p, LucamNative.LucamPropertyFlag f)
        {
            return (GetPropertyFlags(h, p) & f) == f;
        }
        /// <summary>
        /// True only when none of the bits of f are set.
        /// </summary>
        public static bool CheckPropertyFlagsOff(IntPtr h, LucamNative.LucamProperty p, LucamNative.LucamPropertyFlag f)
        {
            return (GetPropertyFlags(h, p) & f) == 0;
        }
        public static bool CheckPropertyFlags(IntPtr h, LucamNative.LucamProperty p, LucamNative.LucamPropertyFlag f, bool state)
        {
            return state ? CheckPropertyFlagsOn(h, p, f) : CheckPropertyFlagsOff(h, p, f);
        }
        /// <summary>
        /// Reads the USE flag of COLOR_FORMAT, not the color format value.
        /// </summary>
        public static bool IsFormatLittleEndian(IntPtr h)
        {
            return CheckPropertyFlagsOn(h, LucamNative.LucamProperty.COLOR_FORMAT, LucamNative.LucamPropertyFlag.USE);
        }
        public static Range<float> GetPropertyRange(IntPtr h, LucamNative.LucamProperty p)
        {
            // The pseudo frame rate's range runs from the lowest to the highest enumerated rate;
            // GetFrameRates throws when none are listed.
            if (p == LucamNative.LucamProperty.PSEUDO_FRAME_RATE)
            {
                var rates = GetFrameRates(h);
                return new Range<float>((float)rates.Min(), (float)rates.Max());
            }

            // The pseudo pixel format is read and set as a LucamPixelFormat code, so its range is
            // in codes too: PF_8 to PF_16.
            if (p == LucamNative.LucamProperty.PSEUDO_PIXEL_FORMAT)
                return new Range<float>((float)LucamNative.LucamPixelFormat.PF_8, (float)LucamNative.LucamPixelFormat.PF_16);

            float d;
            LucamNative.LucamPropertyFlag f;
            float l;
            float u;
            var baseProp = getBaseProperty(p);
            // The native range reports lower, upper, default and flags for the base property; only
            // lower and upper are used here.
            if (!LucamNative.LucamPropertyRange(h, baseProp, out l, out u, out d, out f))
                throw new LucamException(h, "PropertyRange(GetPropertyRange)");

            // Aperture falls as IRIS rises (aperture = sqrt(100 / iris)), so the IRIS upper bound
            // gives the aperture minimum. For example, IRIS 1 to 100 becomes aperture 1 to 10.
            if (p == LucamNative.LucamProperty.PSEUDO_LENS_APERTURE)
                return new Range<float>(GetAperture(u), GetAperture(l));

            if (p == LucamNative.LucamProperty.PSEUDO_BLACK_LEVEL8)
            {
                // Both bounds are divided by the 8-bit scale. At 12 true bits, a BLACK_LEVEL range
                // of 0 to 4095 becomes 0 to 255.9375.
                int d8 = GetTruePixelDepthTo8(h);
                return new Range<float>((l / d8), (u / d8));
            }

            return new Range<float>(l, u);
        }
        /// <summary>
        /// Both helpers make a full GetPropertyRange call, so the pseudo conversions apply to them
        /// too.
        /// </summary>
        public static float GetPropertyMinimum(IntPtr h, LucamNative.LucamProperty p) { return GetPropertyRange(h, p).Min; }
        public static float GetPropertyMaximum(IntPtr h, LucamNative.LucamProperty p) { return GetPropertyRange(h, p).Max; }
        public static LucamNative.LucamPropertyFlag GetPropertyRangeFlags(IntPtr h, LucamNative.LucamProperty p)
        {
            // The pseudo frame rate and pixel format have no native range and report NONE. Other
            // properties return the flags from the native range of their base property.
            if (p.In(LucamNative.LucamProperty.PSEUDO_FRAME_RATE, LucamNative.LucamProperty.PSEUDO_PIXEL_FORMAT))
                return LucamNative.LucamPropertyFlag.NONE;

            LucamNative.LucamPropertyFlag f;
            float d;
            float l;
            float u;
            var baseProp = getBaseProperty(p);
            if (!LucamNative.LucamPropertyRange(h, baseProp, out l, out u, out d, out f))
                throw new LucamException(h, "PropertyRange(GetPropertyRangeFlags)");

            return f;
        }
        public static float GetPropertyDefault(IntPtr h, LucamNative.LucamProperty p)
        {
            // The pseudo frame rate's default is 0, which SetProperty turns into the slowest
            // listed rate, so SetPropertyDefault selects that rate. The pixel format default is
            // PF_8.
            if (p == LucamNative.LucamProperty.PSEUDO_FRAME_RATE)
                return 0;

            if (p == LucamNative.LucamProperty.PSEUDO_PIXEL_FORMAT)
                return (float)LucamNative.LucamPixelFormat.PF_8;

            LucamNative.LucamPropertyFlag f;
            float d;
            float l;
            float u;
            var baseProp = getBaseProperty(p);
            if (!LucamNative.LucamPropertyRange(h, baseProp, out l, out u, out d, out f))
                throw new LucamException(h, "PropertyRange(GetPropertyDefault)");

            // The native default is converted to the pseudo unit the same way as readings, through
            // GetAperture or by dividing by the 8-bit scale.
            if (p == LucamNative.LucamProperty.PSEUDO_LENS_APERTURE)
                return GetAperture(d);

            if (p == LucamNative.LucamProperty.PSEUDO_BLACK_LEVEL8)
                return d / GetTruePixelDepthTo8(h);

            return d;
        }
        /// <summary>
        /// Writes the default with the property's current flags, because the three-argument
        /// SetProperty reads them first. The Check form verifies the value with 5% tolerance.
        /// </summary>
        public static void SetPropertyDefault(IntPtr h, LucamNative.LucamProperty p) { SetProperty(h, p, GetPropertyDefault(h, p)); }
        public static void SetCheckPropertyDefault(IntPtr h, LucamNative.LucamProperty p) { SetCheckProperty(h, p, GetPropertyDefault(h, p)); }
        /// <summary>
        /// Reads the MAX_WIDTH and MAX_HEIGHT properties and truncates each to int. Unlike
        /// GetResolution, this does not depend on the current ROI.
        /// </summary>
        public static Size GetMaxResolution(IntPtr h)
        {
            int w = (int)GetProperty(h, LucamNative.LucamProperty.MAX_WIDTH);
            int r = (int)GetProperty(h, LucamNative.LucamProperty.MAX_HEIGHT);
            return new Size(w, r);
        }
        /// <summary>
        /// Aperture from IRIS is sqrt(100 / iris), so 25 gives 2 and 100 gives 1. GetIris is the
        /// inverse, 100 divided by the aperture squared.
        /// </summary>
        public static float GetAperture(double iris)
        {
            return (float)Math.Sqrt(100.0 / iris);
        }
        public static float GetAperture(IntPtr h)
        {
            return GetAperture(GetProperty(h, LucamNative.LucamProperty.IRIS));
        }
        public static float GetIris(double aperture)
        {
            return 100.0f / (float)Math.Pow(aperture, 2);
        }
        /// <summary>
        /// Writes IRIS directly with the converted value, which has the same result as setting
        /// PSEUDO_LENS_APERTURE through SetProperty.
        /// </summary>
        public static void SetAperture(IntPtr h, double f)
        {
            SetProperty(h, LucamNative.LucamProperty.IRIS, GetIris(f));
        }
        [Obsolete("Use GetPropertyCorrectionMatrix")]
        public static LucamNative.LucamCorrectionMatrix GetLucamCorrectionMatrix(IntPtr h) { return GetPropertyCorrectionMatrix(h); }
        /// <summary>
        /// The property's float value is cast to the enum, so a value that matches no member comes
        /// back as an unnamed numeric enum value; the other GetProperty* enum readers below work
        /// the same way.
        /// </summary>
        public static LucamNative.LucamCorrectionMatrix GetPropertyCorrectionMatrix(IntPtr h)
        {
            return (LucamNative.LucamCorrectionMatrix)GetProperty(h, LucamNative.LucamProperty.CORRECTION_MATRIX);
        }
        [Obsolete("Use GetPropertyDemosaicMethod")]
        public static LucamNative.LucamDemosaicMethod GetLucamDemosaicMethod(IntPtr h) { return GetPropertyDemosaicMethod(h); }
        public static LucamNative.LucamDemosaicMethod GetPropertyDemosaicMethod(IntPtr h)
        {
            return (LucamNative.LucamDemosaicMethod)GetProperty(h, LucamNative.LucamProperty.DEMOSAICING_METHOD);
        }
        [Obsolete("Use GetPropertyColorFormat()")]
        public static LucamNative.LucamColorFormat GetLucamColorFormat(IntPtr h) { return GetPropertyColorFormat(h); }
        public static LucamNative.LucamColorFormat GetPropertyColorFormat(IntPtr h)
        {
            return (LucamNative.LucamColorFormat)GetProperty(h, LucamNative.LucamProperty.COLOR_FORMAT);
        }
        [Obsolete("Use GetPropertyTapConfiguration")]
        public static LucamNative.LucamTapConfiguration GetLucamTapConfiguration(IntPtr h) { return GetPropertyTapConfiguration(h); }
        public static LucamNative.LucamTapConfiguration GetPropertyTapConfiguration(IntPtr h)
        {
            return (LucamNative.LucamTapConfiguration)GetProperty(h, LucamNative.LucamProperty.TAP_CONFIGURATION);
        }
        public static IntPtr CameraOpen(int number)
        {
            var h = IntPtr.Zero;
            // This runs under apiLockRef together with enumeration and close. A zero handle means
            // failure, and because no camera handle exists yet, the exception is built from the
            // library-wide last error.
            lock (apiLockRef)
            {
                h = LucamNative.LucamCameraOpen(number);
                if (h == IntPtr.Zero) throw new LucamException(LucamNative.LucamGetLastError(), "CameraOpen: unable to open camera number " + number);
                return h;
            }
        }
        private static bool compareGigeSerialNumbers(string sn1, uint sn2)
        {
            // Formats the numeric serial as eight upper-case hex digits split into colon-separated
            // byte pairs, so 0x00A1B2C3 becomes 00:A1:B2:C3. That text is compared with sn1 by
            // exact, case-sensitive string equality.
            var sn2s = sn2.ToString("X8");
            sn2s = sn2s.Substring(0, 2) + ":" + sn2s.Substring(2, 2) + ":" + sn2s.Substring(4, 2) + ":" + sn2s.Substring(6, 2);
            return sn1 == sn2s;
        }
        public static IntPtr CameraOpen(string serialNumber)
        {
            lock (apiLockRef)
            {
                // A serial starting with the literal prefix xx:xx: has the prefix stripped and is
                // matched in colon hex form, so xx:xx:00:A1:B2:C3 compares as 00:A1:B2:C3. Any
                // other string is compared with the serial written in decimal.
                var isGigSerial = serialNumber.StartsWith("xx:xx:");
                if (isGigSerial)
                    serialNumber = serialNumber.Substring(6);

                // EnumCameras and CameraOpen(int) take apiLockRef again. A C# lock is re-entrant
                // for the same thread, so these nested locks do not block, and the whole search
                // and open happen under one hold of the lock.
                var cameras = EnumCameras();
                for (int i = 0; i < cameras.Length; i++)
                {
                    if (isGigSerial)
                    {
                        if (compareGigeSerialNumbers(serialNumber, cameras[i].SerialNumber))
                            return CameraOpen(i + 1);
                    }
                    else
                    {
                        if (cameras[i].SerialNumber.ToString() == serialNumber)
                            return CameraOpen(i + 1);
                    }
                }
            }
            // Reached only when no enumerated camera matches. The message shows the serial after
            // any prefix was stripped.
            throw new LucamException(LucamNative.LucamError.CameraNotFound, "CameraOpen: unable to open camera with serial number " + serialNumber);
        }
        public static void CameraClose(IntPtr h)
        {
            // Closing takes the same lock as opening and enumerating.
            lock (apiLockRef)
            {
                if (!LucamNative.LucamCameraClose(h))
                    throw new LucamException(h, "CameraClose.");
            }
        }
        public static bool CameraReset(IntPtr h)
        {
            // A PropertyAccessFailed error is reported as false instead of thrown; any other
            // failure throws.
            if (!LucamNative.LucamCameraReset(h))
            {
                if (LucamNative.LucamGetLastErrorForCamera(h) == LucamNative.LucamError.PropertyAccessFailed)
                    return false;
                throw new LucamException(h, "CameraReset.");
            }
            return true;
        }
        /// <summary>
        /// The StreamVideoStart overloads pick the mode: START_STREAMING without a window and
        /// START_DISPLAY with one. StreamVideoStop passes a zero window.
        /// </summary>
        public static void StreamVideoStart(IntPtr h)
        {
            StreamVideoControl(h, LucamNative.LucamStreamMode.START_STREAMING);
        }
        public static void StreamVideoStart(IntPtr h, int hWnd)
        {
            StreamVideoControl(h, LucamNative.LucamStreamMode.START_DISPLAY, hWnd);
        }
        public static void StreamVideoStart(IntPtr h, IntPtr hWnd)
        {
            StreamVideoControl(h, LucamNative.LucamStreamMode.START_DISPLAY, hWnd);
        }
        public static void StreamVideoStop(IntPtr h)
        {
            StreamVideoControl(h, LucamNative.LucamStreamMode.STOP_STREAMING, IntPtr.Zero);
        }
        public static void StreamVideoControl(IntPtr hCamera, LucamNative.LucamStreamMode controlType, IntPtr hWnd)
        {
            // The clock speed (default -1), tap configuration (default SINGLE) and current frame
            // rate are read only for the trace line. These reads come before the stream call, and
            // GetFrameRate throws when the format cannot be read, in which case the stream call is
            // never made.
            var clockSpeed = (int)GetSupportedProperty(hCamera, LucamNative.LucamProperty.VIDEO_CLOCK_SPEED, -1);
            var tapConfiguration = (LucamNative.LucamTapConfiguration)GetSupportedProperty(hCamera, LucamNative.LucamProperty.TAP_CONFIGURATION, LucamNative.LucamTapConfiguration.SINGLE);
            var dbgMsg = $"StreamVideoControl 0x{hCamera:X}: {controlType} 0x{hWnd:X} {tapConfiguration} Clock {clockSpeed} ({GetFrameRate(hCamera):F2} fps)";
            Trace.WriteLine(dbgMsg);
            if (!LucamNative.LucamStreamVideoControl(hCamera, controlType, hWnd))
                throw new LucamException(hCamera, dbgMsg);
        }
        public static void StreamVideoControl(IntPtr hCamera, LucamNative.LucamStreamMode controlType, int hWnd = 0)
        {
            // An int window handle is widened to IntPtr, and the default 0 means no window.
            StreamVideoControl(hCamera, controlType, (IntPtr)hWnd);
        }
        public static LucamNative.LucamStreamMode GetStreamVideoState(IntPtr h)
        {
            return LucamNative.LucamGetStreamState(h, false);
        }
        /// <summary>
        /// Any of the four start modes counts as streaming. checkPropertyValue uses this to decide
        /// whether to pull a frame.
        /// </summary>
        public static bool IsStreaming(IntPtr h)
        {
            return GetStreamVideoState(h).In(LucamNative.LucamStreamMode.START_DISPLAY,
                                             LucamNative.LucamStreamMode.START_STREAMING,
                                             LucamNative.LucamStreamMode.START_RGBSTREAM,
                                             LucamNative.LucamStreamMode.START_GDISTREAM);
        }
        public static float QueryDisplayFrameRate(IntPtr hCamera)
        {
            float r;
            if (!LucamNative.LucamQueryDisplayFrameRate(hCamera, out r))
                throw new LucamException(hCamera, "LucamQueryDisplayFrameRate()");
            return r;
        }
        /// <summary>
        /// The TakeVideo overloads grab n frames, 1 when n is omitted, into the caller's buffer.
        /// The buffer is not allocated or checked here.
        /// </summary>
        public static void TakeVideo(IntPtr hCamera, int n, byte[] buffer)
        {
            if (!LucamNative.LucamTakeVideo(hCamera, n, buffer))
                throw new LucamException(hCamera, "LucamTakeVideo()");
        }
        public static void TakeVideo(IntPtr hCamera, int n, ushort[] buffer)
        {
            if (!LucamNative.LucamTakeVideo(hCamera, n, buffer))
                throw new LucamException(hCamera, "LucamTakeVideo(ushort[])");
        }
        public static void TakeVideo(IntPtr hCamera, byte[] buffer)
        {
            if (!LucamNative.LucamTakeVideo(hCamera, 1, buffer))
                throw new LucamException(hCamera, "LucamTakeVideo()");
        }
        public static void TakeVideo(IntPtr hCamera, ushort[] buffer)
        {
            if (!LucamNative.LucamTakeVideo(hCamera, 1, buffer))
                throw new LucamException(hCamera, "LucamTakeVideo(ushort[])");
        }
        /// <summary>
        /// Passes a null buffer, so the n frames are taken and not kept. checkPropertyValue calls
        /// this with n = 1.
        /// </summary>
        public static void TakeVideo(IntPtr hCamera, int n = 1)
        {
            if (!LucamNative.LucamTakeVideo(hCamera, n, IntPtr.Zero))
                throw new LucamException(hCamera, "LucamTakeVideo (SkipImage)");
        }
        /// <summary>
        /// The buffer length (the element count for ushort[]) goes in as the size, and the value
        /// the native call writes back is returned; a false result throws.
        /// </summary>
        public static int TakeVideoEx(IntPtr hCamera, byte[] buffer, int timeout)
        {
            int n = buffer.Length;
            if (!LucamNative.LucamTakeVideoEx(hCamera, buffer, ref n, timeout))
                throw new LucamException(hCamera, "LucamTakeVideoEx()");
            return n;
        }
        /// <summary>
        /// Pointer variant: the caller passes the buffer size in size, which is both updated by the
        /// native call and returned.
        /// </summary>
        public static unsafe int TakeVideoEx(IntPtr hCamera, void* buffer, ref int size, int timeout)
        {
            if (!LucamNative.LucamTakeVideoEx(hCamera, buffer, ref size, timeout))
                throw new LucamException(hCamera, "LucamTakeVideoEx()");
            return size;
        }
        public static int TakeVideoEx(IntPtr hCamera, ushort[] buffer, int timeout)
        {
            int n = buffer.Length;
            if (!LucamNative.LucamTakeVideoEx(hCamera, buffer, ref n, timeout))
                throw new LucamException(hCamera, "LucamTakeVideoEx(ushort[])");
            return n;
        }
        public static LucamNative.LucamPixelFormat QueryRgbPreviewPixelFormat(IntPtr hCamera)
        {
            LucamNative.LucamPixelFormat p;
            if (!LucamNative.LucamQueryRgbPreviewPixelFormat(hCamera, out p))
                throw new LucamException(hCamera, "LucamQueryRgbPreviewPixelFormat()");
            return p;
        }
        public static int AddRgbPreviewCallback(IntPtr hCamera, LucamNative.LucamRgbPreviewCallback cb, IntPtr context, LucamNative.LucamPixelFormat rgbPixelFormat)
        {
            // A negative id means failure. The trace line is written before that check, so failed
            // registrations are traced too. The id is what RemoveRgbPreviewCallback takes. Nothing
            // here keeps a reference to cb, so the caller must keep the delegate referenced while
            // it is registered, or the garbage collector may collect it.
            int id = LucamNative.LucamAddRgbPreviewCallback(hCamera, cb, context, rgbPixelFormat);
            var dbgMsg = $"AddRgbPreviewCallback 0x{hCamera:X}: {cb} 0x{context:X} {rgbPixelFormat} id={id}";
            Trace.WriteLine(dbgMsg);
            if (id < 0)
                throw new LucamException(hCamera, dbgMsg);
            return id;
        }
        public static void RemoveRgbPreviewCallback(IntPtr hCamera, int callbackId)
        {
            if (!LucamNative.LucamRemoveRgbPreviewCallback(hCamera, callbackId))
                throw new LucamException(hCamera, "LucamRemoveRgbPreviewCallback()");
        }
        public static int AddSnapshotCallback(IntPtr hCamera, LucamNative.LucamStreamingCallback cb, IntPtr context)
        {
            // A negative return means failure. Otherwise the id is the handle
            // RemoveSnapshotCallback takes; streaming callbacks below follow the same pattern.
            int r = LucamNative.LucamAddSnapshotCallback(hCamera, cb, context);
            if (r < 0)
                throw new LucamException(hCamera, "LucamAddSnapshotCallback()");
            return r;
        }
        public static void RemoveSnapshotCallback(IntPtr hCamera, int callbackId)
        {
            if (!LucamNative.LucamRemoveSnapshotCallback(hCamera, callbackId))
                throw new LucamException(hCamera, "LucamRemoveSnapshotCallback()");
        }
        public static int AddStreamingCallback(IntPtr hCamera, LucamNative.LucamStreamingCallback cb, IntPtr context)
        {
            int r = LucamNative.LucamAddStreamingCallback(hCamera, cb, context);
            if (r < 0)
                throw new LucamException(hCamera, "LucamAddStreamingCallback()");
            return r;
        }
        public static void RemoveStreamingCallback(IntPtr hCamera, int callbackId)
        {
            if (!LucamNative.LucamRemoveStreamingCallback(hCamera, callbackId))
                throw new LucamException(hCamera, "LucamRemoveStreamingCallback()");
        }
        /// <summary>
        /// settings is a struct copy, so anything the native call writes back into it stays local.
        /// </summary>
        public static void TakeSnapshot(IntPtr hCamera, LucamNative.LucamSnapshot settings, byte[] data)
        {
            if (!LucamNative.LucamTakeSnapshot(hCamera, ref settings, data))
                throw new LucamException(hCamera, "TakeSnapShot(byte[])");
        }
        public static void TakeSnapshot(IntPtr hCamera, LucamNative.LucamSnapshot settings, ushort[] data)
        {
            if (!LucamNative.LucamTakeSnapshot(hCamera, ref settings, data))
                throw new LucamException(hCamera, "TakeSnapShot(ushort[])");
        }
        public static void EnableFastFrames(IntPtr h, LucamNative.LucamSnapshot ls)
        {
            // The clock speed (default 1) and still tap configuration are read only for the debug
            // log line, which is also the exception message.
            var clockSpeed = (int)GetSupportedProperty(h, LucamNative.LucamProperty.SNAPSHOT_CLOCK_SPEED, 1);
            var tapConfiguration = (LucamNative.LucamTapConfiguration)GetSupportedProperty(h, LucamNative.LucamProperty.STILL_TAP_CONFIGURATION, LucamNative.LucamTapConfiguration.SINGLE);
            var dbgMsg = $"EnableFastFrames 0x{h:X}: {tapConfiguration} Clock {clockSpeed}";
            DebugLog.WriteLine(DebugContexts.ApiSetProperty, dbgMsg);
            if (!LucamNative.LucamEnableFastFrames(h, ref ls))
                throw new LucamException(h, dbgMsg);
        }
        [Obsolete("Use EnableFastFrames.")]
        public static void FastFramesEnable(IntPtr h, LucamNative.LucamSnapshot ls) { EnableFastFrames(h, ls); }
        public static void DisableFastFrames(IntPtr h)
        {
            if (!LucamNative.LucamDisableFastFrames(h))
                throw new LucamException(h, "DisableFastFrames");
        }
        [Obsolete("Use DisableFastFrames.")]
        public static void FastFramesDisable(IntPtr h) { DisableFastFrames(h); }
        public static void TakeFastFrame(IntPtr hCamera, byte[] data)
        {
            if (!LucamNative.LucamTakeFastFrame(hCamera, data))
                throw new LucamException(hCamera, "LucamTakeFastFrame()");
        }
        public static void TakeFastFrame(IntPtr hCamera, ushort[] data)
        {
            if (!LucamNative.LucamTakeFastFrame(hCamera, data))
                throw new LucamException(hCamera, "LucamTakeFastFrame(ushort[])");
        }
        public static void TakeFastFrame(IntPtr hCamera, IntPtr data)
        {
            if (!LucamNative.LucamTakeFastFrame(hCamera, data))
                throw new LucamException(hCamera, "LucamTakeFastFrame(IntPtr)");
        }
        /// <summary>
        /// Takes n fast frames with a null buffer, one native call each. The first failure throws
        /// and stops the loop, and an n of 0 or less does nothing.
        /// </summary>
        public static void TakeFastFrame(IntPtr hCamera, int n = 1)
        {
            for (int i = 0; i < n; i++)
            {
                if (!LucamNative.LucamTakeFastFrame(hCamera, IntPtr.Zero))
                    throw new LucamException(hCamera, "LucamTakeFastFrame()");
            }
        }
        /// <summary>
        /// The NoTrigger variants take the same buffer types as TakeFastFrame but call the native
        /// no-trigger form; each throws on a false result.
        /// </summary>
        public static void TakeFastFrameNoTrigger(IntPtr hCamera, byte[] data)
        {
            if (!LucamNative.LucamTakeFastFrameNoTrigger(hCamera, data))
                throw new LucamException(hCamera, "LucamTakeFastFrameNoTrigger()");
        }
        public static void TakeFastFrameNoTrigger(IntPtr hCamera, ushort[] data)
        {
            if (!LucamNative.LucamTakeFastFrameNoTrigger(hCamera, data))
                throw new LucamException(hCamera, "LucamTakeFastFrameNoTrigger(ushort[])");
        }
        public static void TakeFastFrameNoTrigger(IntPtr hCamera, IntPtr data)
        {
            if (!LucamNative.LucamTakeFastFrameNoTrigger(hCamera, data))
                throw new LucamException(hCamera, "LucamTakeFastFrameNoTrigger(IntPtr)");
        }
        public static void SetTriggerMode(IntPtr hCamera, bool useHwTrigger)
        {
            if (!LucamNative.LucamSetTriggerMode(hCamera, useHwTrigger))
                throw new LucamException(hCamera, "LucamSetTriggerMode()");
        }
        public static void TriggerFastFrame(IntPtr hCamera)
        {
            if (!LucamNative.LucamTriggerFastFrame(hCamera))
                throw new LucamException(hCamera, "LucamTriggerFastFrame()");
        }
        public static void OneShotAutoWhiteBalance(IntPtr h, int x, int y, int width, int height)
        {
            if (!LucamNative.LucamOneShotAutoWhiteBalance(h, x, y, width, height))
            {
                // Frame too bright and frame too dark are tagged with Data["Transient"] = true, so
                // a caller can tell these two cases from other failures. That exception is built
                // from the library-wide error code; other failures use this camera's error.
                var e = LucamNative.LucamGetLastError();
                if (e == LucamNative.LucamError.FrameTooBright || e == LucamNative.LucamError.FrameTooDark)
                    throw new LucamException(e, "OneShotAutoWhiteBalance().") { Data = { { "Transient", true } } };

                throw new LucamException(h, "OneShotAutoWhiteBalance()");
            }
        }
        public static void OneShotAutoWhiteBalance(IntPtr h, Rectangle Roi)
        {
            OneShotAutoWhiteBalance(h, Roi.X, Roi.Y, Roi.Width, Roi.Height);
        }
        public static void OneShotAutoWhiteBalance(IntPtr h)
        {
            // Uses the whole current ROI, from (0, 0) with its width and height.
            var Roi = GetResolution(h);
            OneShotAutoWhiteBalance(h, 0, 0, Roi.Width, Roi.Height);
        }
        /// <summary>
        /// The Ex forms pass target red/green and blue/green ratios, narrowed to float, along with
        /// the region.
        /// </summary>
        public static void OneShotAutoWhiteBalanceEx(IntPtr hCamera, double redOverGreen, double blueOverGreen, int x, int y, int width, int height)
        {
            if (!LucamNative.LucamOneShotAutoWhiteBalanceEx(hCamera, (float)redOverGreen, (float)blueOverGreen, x, y, width, height))
                throw new LucamException(hCamera, "OneShotAutoWhiteBalanceEx()");
        }
        public static void OneShotAutoWhiteBalanceEx(IntPtr hCamera, double redOverGreen, double blueOverGreen, Rectangle roi)
        {
            OneShotAutoWhiteBalanceEx(hCamera, redOverGreen, blueOverGreen, roi.X, roi.Y, roi.Width, roi.Height);
        }
        /// <summary>
        /// Adjusts the exposure time based on the target intensity for a region of the video.  Default region, if
        /// region is not supplied, is the entire video frame.
        /// </summary>
        /// <param name="target">Median, peak or average intensity target for auto adjustment.</param>
        /// <returns>Programmed exposure in ms.</returns>
        public static float OneShotAutoExposure(IntPtr h, double target = 0)
        {
            var Roi = GetResolution(h);
            const int retryCount = 3;

            // A target of 0 means the camera's AUTO_EXP_TARGET is used. The target is then rounded
            // half up by adding 0.5 and truncating, so 127.6 becomes 128.
            if (target == 0)
                target = GetProperty(h, LucamNative.LucamProperty.AUTO_EXP_TARGET);
            // Only PropertyUnsupported is retried, for up to three attempts 250 ms apart. Any
            // other error throws at once, and three PropertyUnsupported results end in the throw
            // after the loop.
            for (int i = 0; i < retryCount; i++)
            {
                // On success, returns the EXPOSURE value read afterwards, which is what the
                // one-shot programmed.
                if (LucamNative.LucamOneShotAutoExposure(h, ((int)(target + 0.5)), 0, 0, Roi.Width, Roi.Height))
                    return GetProperty(h, LucamNative.LucamProperty.EXPOSURE);
                if (LucamNative.LucamGetLastErrorForCamera(h) != LucamNative.LucamError.PropertyUnsupported)
                    throw new LucamException(h, "OneShotAutoExposure()");
                Thread.Sleep(250);
            }
            throw new LucamException(h, "OneShotAutoExposure()"); ;
        }
        /// <summary>
        /// Adjusts the digital and analog gain for a target intensity for a region of the video.  Default region, if
        /// region is not supplied, is the entire video frame.
        /// </summary>
        /// <param name="target">Median, peak or average intensity target for auto adjustment.</param>
        /// <returns>Programmed analog gain for the camera.</returns>
        public static float OneShotAutoGain(IntPtr h, double target = 0)
        {
            // Uses the same target default and rounding as OneShotAutoExposure, but makes a single
            // attempt and returns GAIN read afterwards.
            var Roi = GetResolution(h);
            if (target == 0)
                target = GetProperty(h, LucamNative.LucamProperty.AUTO_EXP_TARGET);
            if (!LucamNative.LucamOneShotAutoGain(h, (int)(target + 0.5), 0, 0, Roi.Width, Roi.Height))
                throw new LucamException(h, "OneShotAutoGain()");
            return GetProperty(h, LucamNative.LucamProperty.GAIN);
        }
        public static void OneShotAutoIris(IntPtr hCamera, double target, int x, int y, int width, int height)
        {
            // The target is rounded half up, as in the other one-shot calls.
            if (!LucamNative.LucamOneShotAutoIris(hCamera, (int)(target + 0.5), x, y, width, height))
                throw new LucamException(hCamera, "LucamOneShotAutoIris()");
        }
        public static void OneShotAutoIris(IntPtr hCamera, double target, Rectangle roi)
        {
            OneShotAutoIris(hCamera, target, roi.X, roi.Y, roi.Width, roi.Height);
        }
        public static void AdjustWhiteBalance(IntPtr h, LucamNative.LucamSnapshot settings, byte[] data, double redOverGreen, double blueOverGreen, int x, int y, int width, int height)
        {
            // settings is passed as a local struct copy, and data holds the snapshot frame the
            // balance is computed from.
            if (!LucamNative.LucamAdjustWhiteBalanceFromSnapshot(h, ref settings, data, (float)redOverGreen, (float)blueOverGreen, x, y, width, height))
                throw new LucamException(h, "AdjustWhiteBalance");
        }
        public static void AdjustWhiteBalance(IntPtr h, LucamNative.LucamSnapshot settings, byte[] data, double redOverGreen, double blueOverGreen, Rectangle roi)
        {
            AdjustWhiteBalance(h, settings, data, redOverGreen, blueOverGreen, roi.X, roi.Y, roi.Width, roi.Height);
        }
        public static void InitAutoLens(IntPtr hCamera, bool force = false)
        {
            if (!LucamNative.LucamInitAutoLens(hCamera, force))
                throw new LucamException(hCamera, "LucamInitAutoLens()");
        }
        public static void AutoFocusStart(IntPtr hCamera, int x, int y, int width, int height, LucamNative.LucamProgressCallback cb, IntPtr context)
        {
            // The three zeros passed after the region are fixed here and not exposed to callers;
            // progress goes to cb with context.
            if (!LucamNative.LucamAutoFocusStart(hCamera, x, y, width, height, 0, 0, 0, cb, context))
                throw new LucamException(hCamera, "AutoFocusStart()");
        }
        public static void AutoFocusStart(IntPtr hCamera, Rectangle roi, LucamNative.LucamProgressCallback cb, IntPtr context)
        {
            AutoFocusStart(hCamera, roi.X, roi.Y, roi.Width, roi.Height, cb, context);
        }
        public static void AutoFocusWait(IntPtr hCamera, int timeout)
        {
            if (!LucamNative.LucamAutoFocusWait(hCamera, timeout))
                throw new LucamException(hCamera, "AutoFocusWait()");
        }
        public static void AutoFocusStop(IntPtr hCamera)
        {
            if (!LucamNative.LucamAutoFocusStop(hCamera))
                throw new LucamException(hCamera, "AutoFocusStop()");
        }
        public static float AutoFocusQueryProgress(IntPtr hCamera)
        {
            float r;
            if (!LucamNative.LucamAutoFocusQueryProgress(hCamera, out r))
                throw new LucamException(hCamera, "LucamAutoFocusQueryProgress()");
            return r;
        }
        public static void DigitalWhiteBalance(IntPtr hCamera, int x, int y, int width, int height)
        {
            if (!LucamNative.LucamDigitalWhiteBalance(hCamera, x, y, width, height))
                throw new LucamException(hCamera, "LucamDigitalWhiteBalance()");
        }
        public static void DigitalWhiteBalance(IntPtr hCamera, Rectangle roi)
        {
            DigitalWhiteBalance(hCamera, roi.X, roi.Y, roi.Width, roi.Height);
        }
        public static void DigitalWhiteBalanceEx(IntPtr hCamera, double redOverGreen, double blueOverGreen, int x, int y, int width, int height)
        {
            if (!LucamNative.LucamDigitalWhiteBalanceEx(hCamera, (float)redOverGreen, (float)blueOverGreen, x, y, width, height))
                throw new LucamException(hCamera, "LucamDigitalWhiteBalanceEx()");
        }
        public static void DigitalWhiteBalanceEx(IntPtr hCamera, double redOverGreen, double blueOverGreen, Rectangle roi)
        {
            DigitalWhiteBalanceEx(hCamera, redOverGreen, blueOverGreen, roi.X, roi.Y, roi.Width, roi.Height);
        }
        public static void PerformDualTapCorrection(IntPtr hCamera, byte[] data, LucamNative.LucamImageFormat ImageFormat)
        {
            if (!LucamNative.LucamPerformDualTapCorrection(hCamera, data, ref ImageFormat))
                throw new LucamException(hCamera, "LucamPerformDualTapCorrection()");
        }
        /// <summary>
        /// Register to be notified when the camera produces a particular event.
        /// </summary>
        /// <param name="hCamera">A valid camera handle</param>
        /// <param name="eventId">The camera event to form this notification about</param>
        /// <param name="hEvent">A user-created event that will be signaled whenever the eventId occurs</param>
        /// <returns>The registration handle. This handle must be passed to UnregisterEvent before the sync event is closed.</returns>
        public static IntPtr RegisterEventNotification(IntPtr hCamera, LucamNative.LucamEvent eventId, EventWaitHandle hEvent)
        {
            // The native side is given the event's SafeWaitHandle to signal.
            var h = LucamNative.LucamRegisterEventNotification(hCamera, eventId, hEvent.SafeWaitHandle);
            if (h == IntPtr.Zero)
                throw new LucamException(hCamera, "RegisterEventNotification()");
            return h;
        }
        public static void UnregisterEventNotification(IntPtr hCamera, IntPtr hRegistration)
        {
            if (!LucamNative.LucamUnregisterEventNotification(hCamera, hRegistration))
                throw new LucamException(hCamera, "UnregisterEventNotification()");
        }
        public static LucamEventNotification ReadNotification(IntPtr hCamera, LucamNative.LucamEvent eventId = LucamNative.LucamEvent.DEFAULT)
        {
            var notification = new LucamEventNotification();

            int severity;
            // Reads one pending message into a 256-byte buffer, and a false result returns null
            // instead of throwing. Conversions.ToString turns the bytes into the message text.
            byte[] buffer = new byte[256];
            if (!LucamNative.LucamReadNotification(hCamera, eventId, out severity, buffer, buffer.Length))
                return null;

            notification.Severity = severity;
            notification.Message = Conversions.ToString(buffer);

            return notification;
        }
        /// <summary>
        /// Holds one registration: the camera handle, event id, action, the AutoResetEvent the
        /// native library signals, and the registration handle needed to undo it. The constructor
        /// performs the native registration.
        /// </summary>
        private class eventMonitor
        {
            public eventMonitor(IntPtr h, LucamNative.LucamEvent id, Action<IntPtr, LucamNative.LucamEvent, LucamEventNotification> a, bool readNotification = false)
            {
                Handle = h;
                Id = id;
                Action = a;
                Event = new AutoResetEvent(false);
                ReadNotification = readNotification;
                // If registration fails, the new event is closed before the exception is rethrown,
                // so a failed constructor leaves no open event behind.
                try
                {
                    EventRegistrationId = RegisterEventNotification(h, id, Event);
                }
                catch
                {
                    Event.Close();
                    throw;
                }
            }
            public IntPtr Handle;
            public LucamNative.LucamEvent Id;
            public Action<IntPtr, LucamNative.LucamEvent, LucamEventNotification> Action;
            public AutoResetEvent Event;
            public IntPtr EventRegistrationId;
            /// <summary>
            /// When true, the monitor thread reads the notification text before calling Action;
            /// otherwise Action gets null.
            /// </summary>
            public bool ReadNotification;
        }
        /// <summary>
        /// monitorStartup creates cancelEvent and kickEvent once. A null controlEventList is how
        /// RegisterEventNotification knows the thread has not been started.
        /// </summary>
        static Thread monitorThread;
        static AutoResetEvent cancelEvent, kickEvent;
        static List<WaitHandle> controlEventList;
        /// <summary>
        /// Guards monitorEvents and the handle snapshot the thread rebuilds.
        /// </summary>
        private static readonly object monitorLock = new object();
        private static void monitorThreadFn()
        {
            WaitHandle[] monitorHandles;
            // The wait array is always the control events followed by each monitor's event: index
            // 0 is cancelEvent, index 1 is kickEvent, and index 2 onward map to monitors. WaitAny
            // takes at most 64 handles, two of which are the control events.
            lock (monitorLock) monitorHandles = controlEventList.Concat(monitorEvents.Select(x => x.Event)).ToArray();

            while (true)
            {
                int evIndex;
                // If the array still holds an event that UnregisterEventNotification has closed,
                // WaitAny throws ObjectDisposedException. That is handled like a kick, so the
                // array is rebuilt without the closed event.
                try { evIndex = WaitHandle.WaitAny(monitorHandles); }
                catch (ObjectDisposedException) { evIndex = 1; }
                // cancelEvent ends the thread.
                if (evIndex == 0) return;
                // kickEvent means the registration list changed, so the wait array is rebuilt from
                // the current monitors before waiting again.
                if (evIndex == 1) // Control message received
                {
                    lock (monitorLock) monitorHandles = controlEventList.Concat(monitorEvents.Select(x => x.Event)).ToArray();
                    continue;
                }
                eventMonitor c;
                // A monitor removed after the snapshot was built is not found, and its signal is
                // ignored.
                lock (monitorLock) c = monitorEvents.FirstOrDefault(x => x.Event == monitorHandles[evIndex]);
                if (c == null) continue;
                // The action runs on this thread, and an exception from reading or from the action
                // is traced and swallowed so the loop keeps serving other events. A slow action
                // delays every other registration.
                try
                {
                    LucamEventNotification en = null;
                    DebugLog.WriteLine(DebugContexts.ApiEvents, "Caught");
                    if (c.ReadNotification)
                    {
                        en = ReadNotification(c.Handle);
                        DebugLog.WriteLine(DebugContexts.ApiEvents, "Read");
                    }
                    // Action receives the camera handle, the event id and the notification, which
                    // is null unless ReadNotification is set and a message was read.
                    c.Action(c.Handle, c.Id, en);
                    DebugLog.WriteLine(DebugContexts.ApiEvents, "Actioned");
                }
                catch (Exception e) { Trace.WriteLine(e.Message); }
            }
        }
        private static void monitorStartup()
        {
            cancelEvent = new AutoResetEvent(false);
            kickEvent = new AutoResetEvent(false);

            // The order cancel, kick matches the index checks in monitorThreadFn.
            controlEventList = new List<WaitHandle>() { cancelEvent, kickEvent };

            monitorThread = new Thread(monitorThreadFn);
            monitorThread.Name = "EventMonitor";
            // A background thread does not keep the process alive. This method is called while
            // monitorLock is held, so the thread's first snapshot waits until the caller's
            // registration is in the list.
            monitorThread.IsBackground = true;
            monitorThread.Start();
        }
        public static void RegisterEventNotification(IntPtr hCamera, LucamNative.LucamEvent eventId, Action<IntPtr, LucamNative.LucamEvent, LucamEventNotification> action, bool readNotification = false)
        {
            lock (monitorLock)
            {
                // Only one registration is allowed per camera handle and event id, and a duplicate
                // throws before any native call.
                if (monitorEvents.FirstOrDefault(x => x.Handle == hCamera && x.Id == eventId) != null)
                    throw new ArgumentException("EventNotification is already monitored.");

                // The eventMonitor constructor registers with the camera first, so nothing is
                // added if that throws. The first registration starts the thread, which builds its
                // own list; later ones set kickEvent so the running thread rebuilds its wait
                // array.
                monitorEvents.Add(new eventMonitor(hCamera, eventId, action, readNotification));
                if (controlEventList == null) monitorStartup();
                else kickEvent.Set();
            }
        }
        public static void UnregisterEventNotification(IntPtr hCamera, LucamNative.LucamEvent eventId)
        {
            eventMonitor c;
            // An unknown handle and id pair throws ArgumentException.
            lock (monitorLock) c = monitorEvents.FirstOrDefault(x => x.Handle == hCamera && x.Id == eventId);
            if (c == null)
                throw new ArgumentException("EventNotification is not monitored.");

            // The native unregister runs first. Whether it succeeds or throws, the finally block
            // closes the event, drops the monitor and kicks the thread, so local state is cleared
            // even when the camera rejects the call.
            try
            {
                UnregisterEventNotification(hCamera, c.EventRegistrationId);
            }
            finally
            {
                lock (monitorLock)
                {
                    c.Event.Close();
                    monitorEvents.Remove(c);
                }
                // The kick makes the thread rebuild its wait array without the closed event.
                kickEvent.Set();
            }
        }
        public static void UnregisterEventNotifications(IntPtr hCamera)
        {
            // Works on a ToList copy, so UnregisterEventNotification can remove entries from
            // monitorEvents during this loop. Errors for single registrations are swallowed, so
            // the rest are still removed.
            var r = monitorEvents.Where(x => x.Handle == hCamera).ToList();
            foreach (var e in r)
            {
                try
                {
                    UnregisterEventNotification(e.Handle, e.Id);
                }
                catch { }
            }
        }
        public static void UnregisterEventNotifications(LucamNative.LucamEvent eventId)
        {
            // Same as above, but selects by event id across all cameras.
            var r = monitorEvents.Where(x => x.Id == eventId).ToList();
            foreach (var e in r)
            {
                try
                {
                    UnregisterEventNotification(e.Handle, e.Id);
                }
                catch { }
            }
        }
        /// <summary>
        /// Holds all active registrations; entries are added and removed under monitorLock.
        /// </summary>
        private static List<eventMonitor> monitorEvents = new List<eventMonitor>();
        public static byte[] PermanentBufferRead(IntPtr h, int offset, int length)
        {
            // Reads length bytes from the camera's permanent buffer, starting at offset, into a
            // new array.
            var b = new byte[length];
            if (!LucamNative.LucamPermanentBufferRead(h, b, offset, length))
                throw new LucamException(h, "PermanentBufferRead");
            return b;
        }
        public static void PermanentBufferWrite(IntPtr h, byte[] data, int offset)
        {
            // Writes all of data at offset, with the length taken from the array.
            if (!LucamNative.LucamPermanentBufferWrite(h, data, offset, data.Length))
                throw new LucamException(h, "PermanentBufferWrite");
        }
        public static void EnableInterfacePowerSpecViolation(IntPtr hCamera, bool enabled)
        {
            if (!LucamNative.LucamEnableInterfacePowerSpecViolation(hCamera, enabled))
                throw new LucamException(hCamera, "LucamEnableInterfacePowerSpecViolation()");
        }
        public static bool IsInterfacePowerSpecViolationEnabled(IntPtr hCamera)
        {
            bool r;
            if (!LucamNative.LucamIsInterfacePowerSpecViolationEnabled(hCamera, out r))
                throw new LucamException(hCamera, "LucamIsInterfacePowerSpecViolationEnabled()");
            return r;
        }
        public static int[] ReadRegister(IntPtr hCamera, int address, int n)
        {
            // Reads n consecutive register values starting at address; the single-value overload
            // returns element 0.
            int[] r = new int[n];
            if (!LucamNative.LucamReadRegister(hCamera, address, n, r))
                throw new LucamException(hCamera, "LucamReadRegister()");
            return r;
        }
        public static int ReadRegister(IntPtr hCamera, int address)
        {
            return ReadRegister(hCamera, address, 1)[0];
        }
        public static void WriteRegister(IntPtr hCamera, int address, int n, int[] values)
        {
            // n is passed separately from values and is not compared with the array length here.
            if (!LucamNative.LucamWriteRegister(hCamera, address, n, values))
                throw new LucamException(hCamera, "LucamWriteRegister()");
        }
        public static void WriteRegister(IntPtr hCamera, int address, int value)
        {
            WriteRegister(hCamera, address, 1, new int[] { value });
        }
        [Obsolete("Use SaveImageEx().")]
        public static void SaveImage(int width, int height, LucamNative.LucamPixelFormat pf, byte[] data, string filename)
        {
            // No camera handle is involved, so failures throw a plain Exception; SaveImageEx takes
            // the handle and throws LucamException.
            if (!LucamNative.LucamSaveImage(width, height, pf, data, filename))
                throw new Exception("SaveImage(byte[])");
        }
        [Obsolete("Use SaveImageEx().")]
        public static void SaveImage(Size frameSize, LucamNative.LucamPixelFormat pf, byte[] data, string filename)
        {
            SaveImage(frameSize.Width, frameSize.Height, pf, data, filename);
        }
        [Obsolete("Use SaveImageEx().")]
        public static void SaveImage(int width, int height, LucamNative.LucamPixelFormat pf, ushort[] data, string filename)
        {
            if (!LucamNative.LucamSaveImage(width, height, pf, data, filename))
                throw new Exception("SaveImage(ushort[])");
        }
        [Obsolete("Use SaveImageEx().")]
        public static void SaveImage(Size frameSize, LucamNative.LucamPixelFormat pf, ushort[] data, string filename)
        {
            SaveImage(frameSize.Width, frameSize.Height, pf, data, filename);
        }
        public static void SaveImageEx(IntPtr hCamera, int width, int height, LucamNative.LucamPixelFormat pf, byte[] data, string filename)
        {
            if (!LucamNative.LucamSaveImageEx(hCamera, width, height, pf, data, filename))
                throw new LucamException(hCamera, "SaveImageEx(byte[])");
        }
        public static void SaveImageEx(IntPtr hCamera, Size frameSize, LucamNative.LucamPixelFormat pf, byte[] data, string filename)
        {
            SaveImageEx(hCamera, frameSize.Width, frameSize.Height, pf, data, filename);
        }
        public static void SaveImageEx(IntPtr hCamera, int width, int height, LucamNative.LucamPixelFormat pf, ushort[] data, string filename)
        {
            if (!LucamNative.LucamSaveImageEx(hCamera, width, height, pf, data, filename))
                throw new LucamException(hCamera, "SaveImageEx(ushort[])");
        }
        public static void SaveImageEx(IntPtr hCamera, Size frameSize, LucamNative.LucamPixelFormat pf, ushort[] data, string filename)
        {
            SaveImageEx(hCamera, frameSize.Width, frameSize.Height, pf, data, filename);
        }
        public static IntPtr PreviewAVIOpen(string fileName)
        {
            // The AVI preview wrappers work on a file handle, not a camera handle, so they throw a
            // plain Exception or a LucamException built from the library-wide last error. A zero
            // handle from open means failure.
            IntPtr r = LucamNative.LucamPreviewAVIOpen(fileName);
            if (r == System.IntPtr.Zero)
                throw new Exception("LucamPreviewAVIOpen()");
            return r;
        }
        public static void PreviewAVIClose(IntPtr handle)
        {
            if (!LucamNative.LucamPreviewAVIClose(handle))
                throw new Exception("LucamPreviewAVIClose()");
        }
        public static void PreviewAVIControl(IntPtr handle, LucamNative.LucamAviStreamMode controlType, int hWnd)
        {
            if (!LucamNative.LucamPreviewAVIControl(handle, controlType, hWnd))
                throw new Exception("LucamPreviewAVIControl()");
        }
        public static void StreamVideoControlAVI(IntPtr hCamera, LucamNative.LucamStreamMode controlType, string fileName, int hWnd)
        {
            if (!LucamNative.LucamStreamVideoControlAVI(hCamera, controlType, fileName, hWnd))
                throw new LucamException(hCamera, "LucamStreamVideoControlAVI()");
        }
        public static TimeSpan PreviewAVIGetDuration(IntPtr handle)
        {
            long minutes, seconds, milliseconds, microseconds;
            if (!LucamNative.LucamPreviewAVIGetDuration(handle, out minutes, out seconds, out milliseconds, out microseconds))
                throw new LucamException(LucamNative.LucamGetLastError(), "PreviewAVIGetDuration: unable to get duration.");

            // Combines the parts into 100 ns ticks: total seconds, then milliseconds, then
            // microseconds, then times 10. For example, 1 min 2 s 3 ms 4 us gives 62 s, then
            // 62,003 ms, then 62,003,004 us, then 620,030,040 ticks.
            return new TimeSpan((((((minutes * 60) + seconds) * 1000) + milliseconds) * 1000 + microseconds) * 10);
        }
        public static long PreviewAVIGetFrameCount(IntPtr handle)
        {
            long r;
            if (!LucamNative.LucamPreviewAVIGetFrameCount(handle, out r))
                throw new LucamException(LucamNative.LucamGetLastError(), "PreviewAVIGetFrameCount: unable to get value.");
            return r;
        }
        public static float PreviewAVIGetFrameRate(IntPtr handle)
        {
            float r;
            if (!LucamNative.LucamPreviewAVIGetFrameRate(handle, out r))
                throw new LucamException(LucamNative.LucamGetLastError(), "PreviewAVIGetFrameRate: unable to get value.");
            return r;
        }
        public static TimeSpan PreviewAVIGetPositionTime(IntPtr handle)
        {
            long minutes, seconds, milliseconds, microseconds;
            if (!LucamNative.LucamPreviewAVIGetPositionTime(handle, out minutes, out seconds, out milliseconds, out microseconds))
                throw new LucamException(LucamNative.LucamGetLastError(), "PreviewAVIGetPositionTime: unable to get position.");

            return new TimeSpan((((((minutes * 60) + seconds) * 1000) + milliseconds) * 1000 + microseconds) * 10);
        }
        public static long PreviewAVIGetPositionFrame(IntPtr handle)
        {
            long r;
            if (!LucamNative.LucamPreviewAVIGetPositionFrame(handle, out r))
                throw new LucamException(LucamNative.LucamGetLastError(), "PreviewAVIGetPositionFrame: unable to get value.");
            return r;
        }
        public static void PreviewAVISetPositionTime(IntPtr handle, TimeSpan position)
        {
            // Computes the microseconds below the millisecond: ticks / 10 gives whole
            // microseconds, minus whole milliseconds times 1000. For 62.0035 s that is 62,003,500
            // - 62,003,000 = 500. The TimeSpan's Minutes, Seconds and Milliseconds components are
            // passed with it, here 1, 2 and 3.
            var microseconds = (position.Ticks / 10) - (((long)position.TotalMilliseconds) * 1000);
            if (!LucamNative.LucamPreviewAVISetPositionTime(handle, position.Minutes, position.Seconds, position.Milliseconds, microseconds))
                throw new LucamException(LucamNative.LucamGetLastError(), "PreviewAVISetPositionTime: unable to set position.");
        }
        public static void PreviewAVISetPositionFrame(IntPtr handle, long frame)
        {
            if (!LucamNative.LucamPreviewAVISetPositionFrame(handle, frame))
                throw new Exception("LucamPreviewAVISetPositionFrame()");
        }
        public static void PreviewAVIGetFormat(IntPtr handle, out int width, out int height, out LucamNative.LucamAviFileType fileType, out int bitDepth)
        {
            if (!LucamNative.LucamPreviewAVIGetFormat(handle, out width, out height, out fileType, out bitDepth))
                throw new Exception("LucamPreviewAVIGetFormat()");
        }
        public static void ConvertRawAVIToStdVideo(IntPtr hCamera, string outputFileName, string inputFileName, LucamNative.LucamAviFileType outputType)
        {
            if (!LucamNative.LucamConvertRawAVIToStdVideo(hCamera, outputFileName, inputFileName, outputType))
                throw new LucamException(hCamera, "LucamConvertRawAVIToStdVideo()");
        }
        public static void AdjustDisplayWindow(IntPtr hCamera, string title, int x, int y, int width, int height)
        {
            // The title-less overloads pass an empty title, and the Rectangle and Point/Size
            // overloads unpack into x, y, width and height.
            if (!LucamNative.LucamAdjustDisplayWindow(hCamera, title, x, y, width, height))
                throw new LucamException(hCamera, "LucamAdjustDisplayWindow()");
        }
        public static void AdjustDisplayWindow(IntPtr hCamera, int x, int y, int width, int height)
        {
            AdjustDisplayWindow(hCamera, "", x, y, width, height);
        }
        public static void AdjustDisplayWindow(IntPtr hCamera, string title, System.Drawing.Rectangle drawingRectangle)
        {
            AdjustDisplayWindow(hCamera, title, drawingRectangle.X, drawingRectangle.Y,
                                drawingRectangle.Width, drawingRectangle.Height);
        }
        public static void AdjustDisplayWindow(IntPtr hCamera, System.Drawing.Rectangle drawingRectangle)
        {
            AdjustDisplayWindow(hCamera, "", drawingRectangle);
        }
        public static void AdjustDisplayWindow(IntPtr hCamera, string title, System.Drawing.Point drawingLocation,
                                                System.Drawing.Size drawingSize)
        {
            AdjustDisplayWindow(hCamera, title, drawingLocation.X, drawingLocation.Y, drawingSize.Width, drawingSize.Height);
        }
        public static void AdjustDisplayWindow(IntPtr hCamera, System.Drawing.Point drawingLocation,
                                                System.Drawing.Size drawingSize)
        {
            AdjustDisplayWindow(hCamera, "", drawingLocation, drawingSize);
        }
        public static void AdjustDisplayWindow(IntPtr hCamera, string title, int x, int y, double zoomFactor)
        {
            var m = GetFormat(hCamera);
            // Zoom form: the window origin is the negated point scaled by zoomFactor, and the size
            // is the current format size scaled, each truncated to int. With zoom 2, point (100,
            // 50) and a 640 x 480 format, this gives (-200, -100, 1280, 960).
            AdjustDisplayWindow(hCamera, title, (int)(-x * zoomFactor), (int)(-y * zoomFactor), (int)(m.Width * zoomFactor), (int)(m.Height * zoomFactor));
        }
        public static void AdjustDisplayWindow(IntPtr hCamera, int x, int y, double zoomFactor)
        {
            AdjustDisplayWindow(hCamera, "", x, y, zoomFactor);
        }
        public static void AdjustDisplayWindow(IntPtr hCamera, string title, Point location, double zoomFactor)
        {
            AdjustDisplayWindow(hCamera, title, location.X, location.Y, zoomFactor);
        }
        public static void AdjustDisplayWindow(IntPtr hCamera, Point location, double zoomFactor)
        {
            AdjustDisplayWindow(hCamera, "", location, zoomFactor);
        }
        public static void CreateDisplayWindow(IntPtr hCamera, string title, uint dwStyle, int x, int y, int width, int height,
                                        int parentId, int childId)
        {
            if (!LucamNative.LucamCreateDisplayWindow(hCamera, title, dwStyle, x, y, width, height, parentId, childId))
                throw new LucamException(hCamera, "LucamCreateDisplayWindow()");
        }
        public static void CreateDisplayWindow(IntPtr hCamera, string title, uint dwStyle, Rectangle roi,
                                               int parentId, int childId)
        {
            CreateDisplayWindow(hCamera, title, dwStyle, roi.X, roi.Y, roi.Width, roi.Height, parentId, childId);
        }
        public static void DestroyDisplayWindow(IntPtr hCamera)
        {
            if (!LucamNative.LucamDestroyDisplayWindow(hCamera))
                throw new LucamException(hCamera, "LucamDestroyDisplayWindow()");
        }
        public static void DisplayPutMessageDrain(IntPtr hCamera, IntPtr hWnd)
        {
            // The trace line is written before the call and doubles as the exception message.
            var dbgMsg = $"DisplayPutMessageDrain 0x{hCamera:X}: 0x{hWnd:X}";
            Trace.WriteLine(dbgMsg);
            if (!LucamNative.LucamDisplayPutMessageDrain(hCamera, hWnd))
                throw new LucamException(hCamera, dbgMsg);
        }
        public static void DisplayPutMessageDrain(IntPtr hCamera, int hWnd)
        {
            DisplayPutMessageDrain(hCamera, (IntPtr)hWnd);
        }
        public static void DisplayPropertyPage(IntPtr hCamera, int parentWnd)
        {
            if (!LucamNative.LucamDisplayPropertyPage(hCamera, parentWnd))
                throw new LucamException(hCamera, "LucamDisplayPropertyPage()");
        }
        public static void DisplayVideoFormatPage(IntPtr hCamera, int parentWnd)
        {
            if (!LucamNative.LucamDisplayVideoFormatPage(hCamera, parentWnd))
                throw new LucamException(hCamera, "LucamDisplayVideoFormatPage()");
        }
        public static void GpioConfigure(IntPtr hCamera, byte enableOutput)
        {
            if (!LucamNative.LucamGpioConfigure(hCamera, enableOutput))
                throw new LucamException(hCamera, "LucamGpioConfigure()");
        }
        public static void GpioRead(IntPtr hCamera, out byte gpo, out byte gpi)
        {
            if (!LucamNative.LucamGpioRead(hCamera, out gpo, out gpi))
                throw new LucamException(hCamera, "LucamGpioRead()");
        }
        /// <summary>
        /// Returns both GPIO bytes in one array: element 0 is the output byte and element 1 the
        /// input byte.
        /// </summary>
        public static byte[] GpioRead(IntPtr hCamera)
        {
            byte tgpo, tgpi;
            byte[] r = new byte[2];
            if (!LucamNative.LucamGpioRead(hCamera, out tgpo, out tgpi))
                throw new LucamException(hCamera, "LucamGpioRead()");
            r[0] = tgpo; r[1] = tgpi;
            return r;
        }
        public static void GpioWrite(IntPtr hCamera, byte gpo)
        {
            if (!LucamNative.LucamGpioWrite(hCamera, gpo))
                throw new LucamException(hCamera, "LucamGpioWrite()");
        }
        public static void GpoSelect(IntPtr hCamera, byte gpoEnable)
        {
            if (!LucamNative.LucamGpoSelect(hCamera, gpoEnable))
                throw new LucamException(hCamera, "LucamGpoSelect()");
        }
        public static float[] GetCurrentMatrix(IntPtr hCamera)
        {
            // A nine-element array is filled by the native call.
            float[] r = new float[9];
            if (!LucamNative.LucamGetCurrentMatrix(hCamera, r))
                throw new LucamException(hCamera, "GetCurrentMatrix.");
            return r;
        }
        public static void SetupCustomMatrix(IntPtr hCamera, float[] matrix)
        {
            if (!LucamNative.LucamSetupCustomMatrix(hCamera, matrix))
                throw new LucamException(hCamera, "LucamSetupCustomMatrix()");
        }
        public static unsafe int EnableSynchronousSnapshots(int numberOfCameras, IntPtr[] handles, LucamNative.LucamSnapshot[] settings)
        {
            // numberOfCameras must equal both array lengths. The handle array is copied into a
            // fresh array, and each snapshot struct is copied into its own unmanaged block,
            // because the native call takes an array of pointers.
            if ((handles.Length != numberOfCameras) || (settings.Length != numberOfCameras))
                throw new ArgumentException("Inconsistent array length");
            IntPtr[] arg1 = new IntPtr[handles.Length];
            for (int i = 0; i < handles.Length; i++) arg1[i] = handles[i];
            IntPtr[] arg2 = new IntPtr[settings.Length];
            int s = 0;
            try
            {
                for (int i = 0; i < settings.Length; i++)
                {
                    // Slots not yet allocated stay IntPtr.Zero, so if allocation or copying fails
                    // partway, the finally block frees only the blocks that exist. fDeleteOld is
                    // false because the memory is freshly allocated.
                    arg2[i] = Marshal.AllocHGlobal(sizeof(LucamNative.LucamSnapshot));
                    Marshal.StructureToPtr(settings[i], arg2[i], false);
                }
                s = LucamNative.LucamEnableSynchronousSnapshots(numberOfCameras, arg1, arg2);
                // A zero result means failure. Otherwise the returned value is the handle that
                // TakeSynchronousSnapshots and DisableSynchronousSnapshots take.
                if (s == 0)
                    throw new LucamException(LucamNative.LucamGetLastError(), null);
                return s;
            }
            finally
            {
                for (int i = 0; i < settings.Length; i++)
                    if (arg2[i] != IntPtr.Zero)
                        Marshal.FreeHGlobal(arg2[i]);
            }
        }
        public static void TakeSynchronousSnapshots(int syncSnapshotHandle, byte[][] buffers)
        {
            List<GCHandle> deleteHandles = new List<GCHandle>();
            try
            {
                var m = new IntPtr[buffers.Length];
                for (int i = 0; i < buffers.Length; i++)
                {
                    // Each buffer is pinned so the garbage collector cannot move it while the
                    // native call writes through its address. Handles are collected as they are
                    // made, so the finally block unpins exactly those, even if pinning a later
                    // buffer fails.
                    var g = GCHandle.Alloc(buffers[i], GCHandleType.Pinned);
                    m[i] = g.AddrOfPinnedObject();
                    deleteHandles.Add(g);
                }
                // Only a sync handle is available, not a camera handle, so the exception carries
                // the library-wide error.
                if (!LucamNative.LucamTakeSynchronousSnapshots(syncSnapshotHandle, m))
                    throw new LucamException(LucamNative.LucamGetLastError(), null);
            }
            finally
            {
                foreach (var m in deleteHandles)
                    m.Free();
            }
        }
        public static void DisableSynchronousSnapshots(int syncSnapshotHandle)
        {
            if (!LucamNative.LucamDisableSynchronousSnapshots(syncSnapshotHandle))
                throw new LucamException(LucamNative.LucamGetLastError(), null);
        }
        public static byte[] BuildHighResImageEx(IntPtr hCamera, LucamNative.LucamFrameFormat format, int bufferSize,
                                                LucamNative.LucamDeltaPixMode dp, int unused)
        {
            // Allocates bufferSize bytes for the result, and unused is passed through unchanged.
            byte[] buf = new byte[bufferSize];
            if (!LucamNative.LucamBuildHighResImageEx(hCamera, ref format, buf, dp, unused))
                throw new LucamException(hCamera, "LucamBuildHighResImageEx()");
            return buf;
        }
        public static byte[] BuildHighResImageEx(IntPtr hCamera, LucamNative.LucamFrameFormat format,
                                                 LucamNative.LucamDeltaPixMode dp)
        {
            // Sizes the result at three bytes per pixel, so 640 x 480 gives 921,600 bytes; unused
            // is passed as 0.
            int bufferSize = (format.Width * format.Height) * 3;
            int unused = 0;
            byte[] buf = new byte[bufferSize];
            if (!LucamNative.LucamBuildHighResImageEx(hCamera, ref format, buf, dp, unused))
                throw new LucamException(hCamera, "LucamBuildHighResImageEx()");
            return buf;
        }
        /// <summary>
        /// Managed form of a camera's and its host's network settings: the MAC addresses, plus the
        /// IPv4 address, subnet mask and default gateway for each side.
        /// </summary>
        public struct LgcamIPConfiguration
        {
            public PhysicalAddress cameraMac;
            public PhysicalAddress hostMac;

            public IPAddress cameraIPAddress;
            public IPAddress cameraSubnetMask;
            public IPAddress cameraDefaultGateway;

            public IPAddress hostIPAddress;
            public IPAddress hostSubnetMask;
            public IPAddress hostDefaultGateway;
        };
        public static LgcamIPConfiguration GetIPConfiguration(int index)
        {
            LgcamIPConfiguration r;
            LucamNative.LgcamIPConfiguration c = new LucamNative.LgcamIPConfiguration();
            LucamNative.LgcamIPConfiguration h = new LucamNative.LgcamIPConfiguration();
            // Both MAC buffers are six bytes, and PhysicalAddress then wraps them.
            byte[] cameraMac = new byte[6];
            byte[] hostMac = new byte[6];

            if (!LucamNative.LgcamGetIPConfiguration(index, cameraMac, out c, hostMac, out h))
                throw new LucamException(LucamNative.LucamGetLastError(), "LgcamGetIPConfiguration()");

            r.cameraMac = new PhysicalAddress(cameraMac);
            r.hostMac = new PhysicalAddress(hostMac);

            // Taking each field in the layout SetIPConfiguration builds, with the first octet in
            // the most significant byte, NetworkToHostOrder reverses the bytes on a little-endian
            // host so the first octet lands in the low byte, where the IPAddress(long) constructor
            // reads it. Casting through uint keeps the long argument non-negative when the first
            // octet is 128 or more.
            r.cameraIPAddress = new IPAddress((uint)IPAddress.NetworkToHostOrder((int)c.IPAddress));
            r.cameraSubnetMask = new IPAddress((uint)IPAddress.NetworkToHostOrder((int)c.SubnetMask));
            r.cameraDefaultGateway = new IPAddress((uint)IPAddress.NetworkToHostOrder((int)c.DefaultGateway));

            r.hostIPAddress = new IPAddress((uint)IPAddress.NetworkToHostOrder((int)h.IPAddress));
            r.hostSubnetMask = new IPAddress((uint)IPAddress.NetworkToHostOrder((int)h.SubnetMask));
            r.hostDefaultGateway = new IPAddress((uint)IPAddress.NetworkToHostOrder((int)h.DefaultGateway));

            return r;
        }
        public static void SetIPConfiguration(int index, IPAddress IPAddress, IPAddress SubnetMask, IPAddress DefaultGateway)
        {
            // Only IPv4 addresses are accepted for all three values.
            if ((IPAddress.AddressFamily != AddressFamily.InterNetwork) ||
                (SubnetMask.AddressFamily != AddressFamily.InterNetwork) ||
                (DefaultGateway.AddressFamily != AddressFamily.InterNetwork))
                throw new ArgumentException("LgcamSetIPConfiguration() - invalid ip address.");

            byte[] bytes = IPAddress.GetAddressBytes();
            // Packs the four address bytes with the first octet in the most significant byte, so
            // a.b.c.d becomes a<<24 | b<<16 | c<<8 | d. The mask and gateway are packed the same
            // way.
            uint ipaddr = (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
            bytes = SubnetMask.GetAddressBytes();
            uint subnet = (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
            bytes = DefaultGateway.GetAddressBytes();
            uint gateway = (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
            // Only the address, mask and gateway fields are set, and any other field of the native
            // structure keeps its default.
            LucamNative.LgcamIPConfiguration h = new LucamNative.LgcamIPConfiguration();
            h.IPAddress = ipaddr;
            h.SubnetMask = subnet;
            h.DefaultGateway = gateway;
            if (!LucamNative.LgcamSetIPConfiguration(index, ref h))
                throw new LucamException(LucamNative.LucamGetLastError(), "LgcamSetIPConfiguration()");
        }
        #endregion

        /// <summary>
        /// Shared lock object for enumeration, opening and closing. An api instance is created only
        /// to serve as it, and it is private, so outside code cannot lock on it.
        /// </summary>
        private static api apiLockRef = new api();
    }
}
