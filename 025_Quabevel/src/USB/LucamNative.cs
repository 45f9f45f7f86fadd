/*
 * Declares the core lucamapi surface. This includes two size constants for the structs that carry
 * a Size field and the Byte[] buffer overloads that complete the IntPtr, void* and UInt16[] sets.
 * It also includes the calls that count, enumerate, open, reset and close cameras, register
 * callbacks, drive autofocus and get or set HDR mode. LucamCameraOpen returns the IntPtr handle
 * that the hCamera parameters expect, and LucamCameraClose takes it back. LucamGetLastError
 * reports codes as LucamError.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Security;
using System.Diagnostics.CodeAnalysis;

namespace Quabevel.USB
{
    public static partial class LucamNative
    {
        /// <summary>
        /// The byte size of LucamImageFormat: thirteen Int32 fields at offsets 0 to 48 give 48 + 4
        /// = 52. It must change together with that layout.
        /// </summary>
        public const int LucamImageFormatSize = 52;
        /// <summary>
        /// The byte size of LucamConversionParams, which its constructor writes into Size. Eight
        /// 4-byte fields (Size, two enums, FlipX, FlipY, Hue, Saturation and UseColorGainsOverWb,
        /// each Boolean as a 4-byte BOOL) plus three Single gains give 32 + 12 = 44.
        /// </summary>
        public const int LucamConversionParamsSize = 44;

        /// <summary>
        /// Byte[] arrays are blittable. Each is pinned for the call, element 0's address is passed,
        /// and native writes appear without a copy-back. Capacity in bytes equals Length. The
        /// explicit EntryPoint equals the method name, so binding is the same as in the other
        /// overload sets.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamAdjustWhiteBalanceFromSnapshot")]
        public static extern Boolean LucamAdjustWhiteBalanceFromSnapshot(IntPtr hCamera, ref LucamSnapshot settings, Byte[] data, Single redOverGreen, Single blueOverGreen, Int32 x, Int32 y, Int32 width, Int32 height);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamBuildHighResImageEx")]
        public static extern Boolean LucamBuildHighResImageEx(IntPtr hCamera, ref LucamFrameFormat format, Byte[] buffer, LucamDeltaPixMode dp, Int32 unused);

        /// <summary>
        /// For a byte destination with a UInt16[] source, C# picks the mixed overloads near the end
        /// of this file instead.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamConvertFrameToRgb24")]
        public static extern Boolean LucamConvertFrameToRgb24(IntPtr hCamera, Byte[] dst, Byte[] src, Int32 width, Int32 height, LucamPixelFormat pf, ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamConvertFrameToRgb24Ex")]
        public static extern Boolean LucamConvertFrameToRgb24Ex(IntPtr hCamera, Byte[] dst, Byte[] src, ref LucamImageFormat ifmt, ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamConvertFrameToRgb32")]
        public static extern Boolean LucamConvertFrameToRgb32(IntPtr hCamera, Byte[] dst, Byte[] src, Int32 width, Int32 height, LucamPixelFormat pf, ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamConvertFrameToRgb32Ex")]
        public static extern Boolean LucamConvertFrameToRgb32Ex(IntPtr hCamera, Byte[] dst, Byte[] src, ref LucamImageFormat ifmt, ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamConvertFrameToRgb48")]
        public static extern Boolean LucamConvertFrameToRgb48(IntPtr hCamera, Byte[] dst, Byte[] src, Int32 width, Int32 height, LucamPixelFormat pf, ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamConvertFrameToRgb48Ex")]
        public static extern Boolean LucamConvertFrameToRgb48Ex(IntPtr hCamera, Byte[] dst, Byte[] src, ref LucamImageFormat ifmt, ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamConvertFrameToGreyscale8")]
        public static extern Boolean LucamConvertFrameToGreyscale8(IntPtr hCamera, Byte[] dst, Byte[] src, Int32 width, Int32 height, LucamPixelFormat pf, ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamConvertFrameToGreyscale8Ex")]
        public static extern Boolean LucamConvertFrameToGreyscale8Ex(IntPtr hCamera, Byte[] dst, Byte[] src, ref LucamImageFormat ifmt, ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamConvertFrameToGreyscale16")]
        public static extern Boolean LucamConvertFrameToGreyscale16(IntPtr hCamera, Byte[] dst, Byte[] src, Int32 width, Int32 height, LucamPixelFormat pf, ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamConvertFrameToGreyscale16Ex")]
        public static extern Boolean LucamConvertFrameToGreyscale16Ex(IntPtr hCamera, Byte[] dst, Byte[] src, ref LucamImageFormat ifmt, ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamGetImageIntensity")]
        public static extern Boolean LucamGetImageIntensity(IntPtr hCamera, Byte[] data, ref LucamImageFormat pImageFormat, int x, int y, int width, int height, out Single pIntensity, out Single pRedIntensity, out Single pGreen1Intensity, out Single pGreen2Intensity, out Single pBlueIntensity);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamPerformDualTapCorrection")]
        public static extern Boolean LucamPerformDualTapCorrection(IntPtr hCamera, Byte[] data, ref LucamImageFormat ImageFormat);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamPerformMultiTapCorrection")]
        public static extern Boolean LucamPerformMultiTapCorrection(IntPtr hCamera, Byte[] data, ref LucamImageFormat ImageFormat);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamPerformMonoGridCorrection")]
        public static extern Boolean LucamPerformMonoGridCorrection(IntPtr hCamera, Byte[] data, ref LucamImageFormat ImageFormat);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamPermanentBufferRead")]
        public static extern Boolean LucamPermanentBufferRead(IntPtr hCamera, Byte[] data, Int32 offset, Int32 length);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamPermanentBufferWrite")]
        public static extern Boolean LucamPermanentBufferWrite(IntPtr hCamera, Byte[] data, Int32 offset, Int32 length);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamTakeFastFrame")]
        public static extern Boolean LucamTakeFastFrame(IntPtr hCamera, byte[] data);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamForceTakeFastFrame")]
        public static extern Boolean LucamForceTakeFastFrame(IntPtr hCamera, Byte[] data);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamTakeFastFrameNoTrigger")]
        public static extern Boolean LucamTakeFastFrameNoTrigger(IntPtr hCamera, Byte[] data);

        /// <summary>
        /// settings goes by ref and holds bool fields, so it is copied in and back. data carries no
        /// size, so it must be allocated from the current frame format.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamTakeSnapshot")]
        public static extern Boolean LucamTakeSnapshot(IntPtr hCamera, ref LucamSnapshot settings, Byte[] data);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamTakeVideo")]
        public static extern Boolean LucamTakeVideo(IntPtr hCamera, Int32 n, Byte[] buffer);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", EntryPoint = "LucamTakeVideoEx")]
        public static extern Boolean LucamTakeVideoEx(IntPtr hCamera, Byte[] buffer, ref Int32 size, Int32 timeout);

        /// <summary>
        /// Returns the handle that every hCamera parameter expects. The IntPtr is opaque here, and
        /// LucamCameraClose takes it back.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern IntPtr LucamCameraOpen(Int32 n);

        /// <summary>
        /// count goes separately from v, so it must not exceed v.Length, and nothing here checks
        /// that. LucamVersion is blittable, so the array is pinned and filled in place.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Int32 LucamEnumCameras([Out] LucamVersion[] v, Int32 count);

        /// <summary>
        /// Takes no handle, unlike LucamGetLastErrorForCamera. Both return LucamError, whose values
        /// run from 0x00 to 0x70 with no gaps.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern LucamError LucamGetLastError();

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Int32 LucamNumCameras();

        /// <summary>
        /// Takes no camera handle, only one of the LucamExternalInterface values 1 to 5.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamSelectExternInterface(LucamExternalInterface externInterface);

        /// <summary>
        /// The delegate is turned into a native function pointer for this call, but the runtime
        /// does not keep the delegate alive afterwards. Hold a reference until the matching remove
        /// call, which takes an Int32 callbackId like the Int32 returned here. Otherwise the GC can
        /// collect the delegate while native code may still call it.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Int32 LucamAddRgbPreviewCallback(IntPtr hCamera, LucamRgbPreviewCallback cb, IntPtr context, LucamPixelFormat rgbPixelFormat);

        /// <summary>
        /// Snapshot and streaming callbacks share LucamStreamingCallback and follow the same
        /// lifetime rule, paired with LucamRemoveSnapshotCallback and LucamRemoveStreamingCallback.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Int32 LucamAddSnapshotCallback(IntPtr hCamera, LucamStreamingCallback cb, IntPtr context);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Int32 LucamAddStreamingCallback(IntPtr hCamera, LucamStreamingCallback cb, IntPtr context);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamAdjustDisplayWindow(IntPtr hCamera, String title, Int32 x, Int32 y, Int32 width, Int32 height);

        /// <summary>
        /// cb is a LucamProgressCallback with a float percentage argument. Keep it referenced for
        /// as long as focusing can still report progress, and pass IntPtr.Zero as context when none
        /// is needed.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamAutoFocusStart(IntPtr hCamera, Int32 x, Int32 y, Int32 width, Int32 height, Single putZeroThere1, Single putZeroThere2, Single putZeroThere3, LucamProgressCallback cb, IntPtr context);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamAutoFocusWait(IntPtr hCamera, Int32 timeout);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamAutoFocusStop(IntPtr hCamera);

        /// <summary>
        /// The out Single has the same type as the progress callback's percentage argument.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamAutoFocusQueryProgress(IntPtr hCamera, out Single percentageCompleted);

        /// <summary>
        /// Takes the handle from LucamCameraOpen. The caller's IntPtr is not cleared, so copies of
        /// it must not be used afterwards.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamCameraClose(IntPtr hCamera);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamCameraReset(IntPtr hCamera);

        /// <summary>
        /// internal, so only this assembly can call the mixed form with a Byte[] destination and a
        /// UInt16[] source. The Greyscale16 form below is internal too, while the Rgb forms are
        /// public.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        internal static extern Boolean LucamConvertFrameToGreyscale8(IntPtr hCamera, Byte[] dst, UInt16[] src, Int32 width, Int32 height, LucamPixelFormat pf, ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        internal static extern Boolean LucamConvertFrameToGreyscale16(IntPtr hCamera, Byte[] dst, UInt16[] src, Int32 width, Int32 height, LucamPixelFormat pf, ref LucamConversion parms);

        /// <summary>
        /// C# picks this overload when dst is Byte[] and src is UInt16[]. Both arrays are pinned
        /// for the call.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb24(IntPtr hCamera, Byte[] dst, UInt16[] src, Int32 width, Int32 height, LucamPixelFormat pf, ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb32(IntPtr hCamera, Byte[] dst, UInt16[] src, Int32 width, Int32 height, LucamPixelFormat pf, ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb48(IntPtr hCamera, Byte[] dst, UInt16[] src, Int32 width, Int32 height, LucamPixelFormat pf, ref LucamConversion parms);

        /// <summary>
        /// Four Int32 fields plus two 8-byte inline arrays give 16 + 8 + 8 = 32 bytes. The Byte[]
        /// fields make the struct non-blittable, so a ref argument is copied in and back, and
        /// 8-element arrays are created on the way back.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        public struct LucamSSBinDesc
        {
            public int Flags;
            public int Reserved;
            public int SSNot1Count;
            public int BinNot1Count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] SSFormatsNot1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] BinFormatsNot1;
        }

        /// <summary>
        /// hdrmode is ref rather than out, so C# requires the caller to initialise it before the
        /// call. LucamHdrMode is an int-sized enum passed by address.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetHdrMode(IntPtr hCamera, ref LucamHdrMode hdrmode);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamSetHdrMode(IntPtr hCamera, LucamHdrMode hdrmode);
    }
}
