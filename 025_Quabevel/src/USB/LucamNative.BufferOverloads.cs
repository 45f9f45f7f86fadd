/*
 * Declares the frame-buffer functions of the lucamapi library in three buffer forms: IntPtr,
 * unsafe void* and UInt16[]. Together with the Byte[] forms in LucamNative.cs, they share the same
 * names. No EntryPoint is given, so every overload of a name binds to the export with that name,
 * and only the marshaling of the buffer argument differs. IntPtr and void* reach native code as
 * raw addresses, which the caller must keep valid and pinned. UInt16[] arrays are blittable, so
 * the marshaler pins each one for the call and passes the address of element 0. C# picks the
 * overload from the argument's static type.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Quabevel.USB
{
    public static partial class LucamNative
    {
        /// <summary>
        /// An IntPtr is passed through unchanged and nothing is pinned. Memory from
        /// Marshal.AllocHGlobal, a pinned GCHandle or a native callback must stay valid until the
        /// call returns. settings goes by ref, and because LucamSnapshot holds bool fields it is
        /// not blittable, so it is copied to native memory before the call and copied back after
        /// it. The rectangle travels as four plain Int32 values that nothing here checks. The
        /// Boolean result is marshaled as a 4-byte Win32 BOOL. SuppressUnmanagedCodeSecurity drops
        /// the per-call security stack walk on .NET Framework.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamAdjustWhiteBalanceFromSnapshot(
            IntPtr hCamera,
            ref LucamSnapshot settings,
            IntPtr data,
            Single redOverGreen,
            Single blueOverGreen,
            Int32 x,
            Int32 y,
            Int32 width,
            Int32 height);

        /// <summary>
        /// LucamFrameFormat holds only integer and enum fields, so it is blittable, and ref format
        /// gives native code a pinned pointer to the caller's own struct. No size accompanies
        /// buffer, so nothing in this declaration limits what is read from or written to it.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamBuildHighResImageEx(
            IntPtr hCamera,
            ref LucamFrameFormat format,
            IntPtr buffer,
            LucamDeltaPixMode dp,
            Int32 unused);

        /// <summary>
        /// No byte counts come with dst or src. width, height and pf are the only geometry passed,
        /// so the caller sizes both buffers from them. parms is LucamConversion, two int-sized
        /// enums, 8 bytes and blittable, passed by address.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb24(
            IntPtr hCamera,
            IntPtr dst,
            IntPtr src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        /// <summary>
        /// The Ex form replaces width, height and pf with LucamImageFormat, a 52-byte block of
        /// Int32 fields. It also replaces LucamConversion with LucamConversionParams, whose
        /// constructor writes 44 into Size and is the only code that sets its private
        /// UseColorGainsOverWb. A default LucamConversionParams has Size 0.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb24Ex(
            IntPtr hCamera,
            IntPtr dst,
            IntPtr src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        /// <summary>
        /// The parameter list matches LucamConvertFrameToRgb24 and the other non-Ex conversions, so
        /// the compiler cannot catch a call made to the wrong conversion. The size of dst rests
        /// entirely on the caller.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb32(
            IntPtr hCamera,
            IntPtr dst,
            IntPtr src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        /// <summary>
        /// Both structs go by ref, so native code can write into them. ifmt is blittable and is
        /// pinned in place, while parms holds Boolean fields and is copied back after the call.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb32Ex(
            IntPtr hCamera,
            IntPtr dst,
            IntPtr src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        /// <summary>
        /// With an IntPtr dst the caller alone decides the element type behind the address. In the
        /// UInt16[] overloads the array type fixes it at two bytes per element.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb48(
            IntPtr hCamera,
            IntPtr dst,
            IntPtr src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        /// <summary>
        /// This is the Ex counterpart of LucamConvertFrameToRgb48 and takes its geometry from ifmt
        /// instead of explicit width, height and pf.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb48Ex(
            IntPtr hCamera,
            IntPtr dst,
            IntPtr src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        /// <summary>
        /// The greyscale conversions keep the colour conversions' signature, so parms still carries
        /// a demosaic method and a correction matrix here.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToGreyscale8(
            IntPtr hCamera,
            IntPtr dst,
            IntPtr src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToGreyscale8Ex(
            IntPtr hCamera,
            IntPtr dst,
            IntPtr src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToGreyscale16(
            IntPtr hCamera,
            IntPtr dst,
            IntPtr src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToGreyscale16Ex(
            IntPtr hCamera,
            IntPtr dst,
            IntPtr src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        /// <summary>
        /// Reads data within the x, y, width, height rectangle and returns five Single values
        /// through out parameters, named for overall, red, green1, green2 and blue. out parameters
        /// hold a value after any call, so check the Boolean result before using them.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetImageIntensity(
            IntPtr hCamera,
            IntPtr data,
            ref LucamImageFormat pImageFormat,
            int x,
            int y,
            int width,
            int height,
            out Single pIntensity,
            out Single pRedIntensity,
            out Single pGreen1Intensity,
            out Single pGreen2Intensity,
            out Single pBlueIntensity);

        /// <summary>
        /// The three correction calls take one buffer and its format and return only a Boolean. Any
        /// change they make can only land in data itself.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPerformDualTapCorrection(IntPtr hCamera, IntPtr data, ref LucamImageFormat ImageFormat);
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPerformMultiTapCorrection(IntPtr hCamera, IntPtr data, ref LucamImageFormat ImageFormat);
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPerformMonoGridCorrection(IntPtr hCamera, IntPtr data, ref LucamImageFormat ImageFormat);

        /// <summary>
        /// offset and length pass straight through, and nothing ties length to the memory behind
        /// data. The caller must make sure data covers whatever the call reads or writes.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPermanentBufferRead(IntPtr hCamera, IntPtr data, Int32 offset, Int32 length);

        /// <summary>
        /// Takes the same offset and length parameters as LucamPermanentBufferRead. The two are the
        /// only permanent-buffer calls in the document.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPermanentBufferWrite(IntPtr hCamera, IntPtr data, Int32 offset, Int32 length);

        /// <summary>
        /// The fast-frame calls take only a handle and a buffer. The only fast-frame call in the
        /// document that accepts a LucamSnapshot is LucamEnableFastFrames.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamTakeFastFrame(IntPtr hCamera, IntPtr data);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamForceTakeFastFrame(IntPtr hCamera, IntPtr data);

        /// <summary>
        /// This is the third fast-frame form, with the same two arguments. LucamTriggerFastFrame
        /// and LucamCancelTakeFastFrame, declared with the handle alone, are the related fast-frame
        /// calls.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamTakeFastFrameNoTrigger(IntPtr hCamera, IntPtr data);

        /// <summary>
        /// Unlike the fast-frame calls, settings travel with each snapshot. They go by ref, so
        /// whatever native code stores in the copy is written back to the caller's struct.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamTakeSnapshot(
            IntPtr hCamera,
            ref LucamSnapshot settings,
            IntPtr data);

        /// <summary>
        /// n is an Int32 count with no matching buffer size. The caller must size buffer from n and
        /// the current frame format.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamTakeVideo(
            IntPtr hCamera,
            Int32 n,
            IntPtr buffer);

        /// <summary>
        /// size is ref: one Int32 goes in, and whatever native code stores there is copied back
        /// into the caller's variable. timeout is a plain Int32.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamTakeVideoEx(
            IntPtr hCamera,
            IntPtr buffer,
            ref Int32 size,
            Int32 timeout);



        /// <summary>
        /// The unsafe overloads need an unsafe context, usually a fixed statement, stackalloc or
        /// native memory. The pointer is passed unchanged and the GC does not track it, so a fixed
        /// block must enclose the whole call. byte* and ushort* convert implicitly to void*, so one
        /// overload accepts either.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamAdjustWhiteBalanceFromSnapshot(
                        IntPtr hCamera,
                        ref LucamSnapshot settings,
                        void* data,
                        Single redOverGreen,
                        Single blueOverGreen,
                        Int32 x,
                        Int32 y,
                        Int32 width,
                        Int32 height);

        /// <summary>
        /// A void* and an IntPtr marshal identically. This overload only saves the caller a cast
        /// from a pointer.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamBuildHighResImageEx(
                        IntPtr hCamera,
                        ref LucamFrameFormat format,
                        void* buffer,
                        LucamDeltaPixMode dp,
                        Int32 unused);

        /// <summary>
        /// To pin two managed arrays for dst and src when their element types differ, nest two
        /// fixed statements. One fixed statement with two declarators works only for a single
        /// pointer type.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamConvertFrameToRgb24(
            IntPtr hCamera,
            void* dst,
            void* src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamConvertFrameToRgb24Ex(
            IntPtr hCamera,
            void* dst,
            void* src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamConvertFrameToRgb32(
            IntPtr hCamera,
            void* dst,
            void* src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamConvertFrameToRgb32Ex(
            IntPtr hCamera,
            void* dst,
            void* src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamConvertFrameToRgb48(
            IntPtr hCamera,
            void* dst,
            void* src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamConvertFrameToRgb48Ex(
            IntPtr hCamera,
            void* dst,
            void* src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamConvertFrameToGreyscale8(IntPtr hCamera,
            void* dst,
            void* src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamConvertFrameToGreyscale8Ex(IntPtr hCamera,
            void* dst,
            void* src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamConvertFrameToGreyscale16(IntPtr hCamera,
            void* dst,
            void* src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamConvertFrameToGreyscale16Ex(IntPtr hCamera,
            void* dst,
            void* src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamGetImageIntensity(IntPtr hCamera,
            void* data,
            ref LucamImageFormat pImageFormat,
            int x,
            int y,
            int width,
            int height,
            out Single pIntensity,
            out Single pRedIntensity,
            out Single pGreen1Intensity,
            out Single pGreen2Intensity,
            out Single pBlueIntensity);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamPerformDualTapCorrection(IntPtr hCamera, void* data, ref LucamImageFormat ImageFormat);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamPerformMultiTapCorrection(IntPtr hCamera, void* data, ref LucamImageFormat ImageFormat);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamPerformMonoGridCorrection(IntPtr hCamera, void* data, ref LucamImageFormat ImageFormat);

        /// <summary>
        /// The managed side applies offset to nothing and passes data exactly as given.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamPermanentBufferRead(IntPtr hCamera, void* data, Int32 offset, Int32 length);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamPermanentBufferWrite(IntPtr hCamera, void* data, Int32 offset, Int32 length);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamTakeFastFrame(IntPtr hCamera, void* data);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamForceTakeFastFrame(IntPtr hCamera, void* data);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamTakeFastFrameNoTrigger(IntPtr hCamera, void* data);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamTakeSnapshot(IntPtr hCamera, ref LucamSnapshot settings, void* data);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamTakeVideo(IntPtr hCamera, Int32 n, void* buffer);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern unsafe Boolean LucamTakeVideoEx(IntPtr hCamera, void* buffer, ref Int32 size, Int32 timeout);



        /// <summary>
        /// UInt16[] arrays are pinned for the call and element 0's address is passed, so native
        /// writes show up in the array without a copy-back. Capacity in bytes is twice Length:
        /// 1,000 elements give 2,000 bytes. A null array goes through as a null pointer. A bare
        /// null literal fits the Byte[], UInt16[] and void* overloads alike and is a compile-time
        /// ambiguity, so it needs a cast.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamAdjustWhiteBalanceFromSnapshot(
                        IntPtr hCamera,
                        ref LucamSnapshot settings,
                        UInt16[] data,
                        Single redOverGreen,
                        Single blueOverGreen,
                        Int32 x,
                        Int32 y,
                        Int32 width,
                        Int32 height);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamBuildHighResImageEx(
                        IntPtr hCamera,
                        ref LucamFrameFormat format,
                        UInt16[] buffer,
                        LucamDeltaPixMode dp,
                        Int32 unused);

        /// <summary>
        /// Both arrays are UInt16[] here. LucamNative.cs also declares a form with a Byte[] dst and
        /// a UInt16[] src, which C# picks when the two arrays differ in type.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb24(
            IntPtr hCamera,
            UInt16[] dst,
            UInt16[] src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb24Ex(
            IntPtr hCamera,
            UInt16[] dst,
            UInt16[] src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb32(
            IntPtr hCamera,
            UInt16[] dst,
            UInt16[] src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb32Ex(
            IntPtr hCamera,
            UInt16[] dst,
            UInt16[] src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb48(
            IntPtr hCamera,
            UInt16[] dst,
            UInt16[] src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToRgb48Ex(
            IntPtr hCamera,
            UInt16[] dst,
            UInt16[] src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToGreyscale8(
            IntPtr hCamera,
            UInt16[] dst,
            UInt16[] src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToGreyscale8Ex(
            IntPtr hCamera,
            UInt16[] dst,
            UInt16[] src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToGreyscale16(
            IntPtr hCamera,
            UInt16[] dst,
            UInt16[] src,
            Int32 width,
            Int32 height,
            LucamPixelFormat pf,
            ref LucamConversion parms);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamConvertFrameToGreyscale16Ex(
            IntPtr hCamera,
            UInt16[] dst,
            UInt16[] src,
            ref LucamImageFormat ifmt,
            ref LucamConversionParams parms);

        /// <summary>
        /// Only the type of data changes across the GetImageIntensity overloads. The rectangle and
        /// the five out values are the same in each.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetImageIntensity(
            IntPtr hCamera,
            UInt16[] data,
            ref LucamImageFormat pImageFormat,
            int x,
            int y,
            int width,
            int height,
            out Single pIntensity,
            out Single pRedIntensity,
            out Single pGreen1Intensity,
            out Single pGreen2Intensity,
            out Single pBlueIntensity);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPerformDualTapCorrection(IntPtr hCamera, UInt16[] data, ref LucamImageFormat ImageFormat);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPerformMultiTapCorrection(IntPtr hCamera, UInt16[] data, ref LucamImageFormat ImageFormat);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPerformMonoGridCorrection(IntPtr hCamera, UInt16[] data, ref LucamImageFormat ImageFormat);

        /// <summary>
        /// length is passed unchanged. Whether it counts bytes or elements of this array is not
        /// decided by the UInt16[] type.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPermanentBufferRead(IntPtr hCamera, UInt16[] data, Int32 offset, Int32 length);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPermanentBufferWrite(IntPtr hCamera, UInt16[] data, Int32 offset, Int32 length);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamTakeFastFrame(IntPtr hCamera, UInt16[] data);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamForceTakeFastFrame(IntPtr hCamera, UInt16[] data);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamTakeFastFrameNoTrigger(IntPtr hCamera, UInt16[] data);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamTakeSnapshot(IntPtr hCamera, ref LucamSnapshot settings, UInt16[] data);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamTakeVideo(IntPtr hCamera, Int32 n, UInt16[] buffer);

        /// <summary>
        /// This is the last of the UInt16[] set. The Byte[] counterparts in LucamNative.cs give an
        /// explicit EntryPoint equal to the method name, so they bind to the same exports.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamTakeVideoEx(IntPtr hCamera, UInt16[] buffer, ref Int32 size, Int32 timeout);
    }
}
