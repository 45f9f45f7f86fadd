using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Quabevel.USB
{
    public static partial class LucamNative
    {
        /// <summary>
        /// The file type used by LucamConvertRawAVIToStdVideo and LucamPreviewAVIGetFormat.
        /// </summary>
        public enum LucamAviFileType
        {
            AVI_RAW_QUABEVEL = 0,
            AVI_STANDARD_24 = 1,
            AVI_STANDARD_32 = 2,
            AVI_XVID_24 = 3,
            AVI_STANDARD_8 = 4, // No longer supported, kept for backwards compatibility.
        }

        public enum LucamAviStreamMode
        {
            STOP_AVI = 0,
            START_AVI = 1,
            PAUSE_AVI = 2,
        }

        /// <summary>
        /// The file names are marshalled as UTF-16 because CharSet is Unicode. The display and save
        /// imports here, other than the W save imports, do not set it and use ANSI.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", CharSet = CharSet.Unicode)]
        public static extern Boolean LucamConvertRawAVIToStdVideo(IntPtr hCamera, String outputFileName, String inputFileName, LucamAviFileType outputType);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamCreateDisplayWindow(IntPtr hCamera, String title, UInt32 dwStyle, Int32 x, Int32 y, Int32 width, Int32 height, Int32 parentId, Int32 childId);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamDestroyDisplayWindow(IntPtr hCamera);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamDigitalWhiteBalance(IntPtr hCamera, Int32 x, Int32 y, Int32 width, Int32 height);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamDigitalWhiteBalanceEx(IntPtr hCamera, Single redOverGreen, Single blueOverGreen, Int32 x, Int32 y, Int32 width, Int32 height);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamDisableFastFrames(IntPtr hCamera);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamDisplayPropertyPage(IntPtr hCamera, Int32 parentWnd);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamDisplayVideoFormatPage(IntPtr hCamera, Int32 parentWnd);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamEnableFastFrames(IntPtr hCamera, ref LucamSnapshot settings);

        // Controls the coping with a camera power that draws more than allowed by the USB port.
        // Default is to enable protection and workarounds.  Disabling it may result in 
        // flickering, vanishing cameras, unreliable initializations, etc.
        // For advanced users only.
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamEnableInterfacePowerSpecViolation(IntPtr hCamera, Boolean enabled);

        /// <summary>
        /// pSettings is marked [In], so the array contents are copied in before the call. A
        /// second overload with IntPtr arrays returns an Int32.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern IntPtr LucamEnableSynchronousSnapshots(int numberOfCameras, IntPtr hCamera, [In] LucamSnapshot[] pSettings);

        /// <summary>
        /// With an IntPtr argument, the caller can pass a null pointer instead of an array. The
        /// Int32 result comes straight from the driver.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Int32 LucamEnumAvailableFrameRates(IntPtr hCamera, Int32 count, Single[] availableframerates);
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Int32 LucamEnumAvailableFrameRates(IntPtr hCamera, Int32 count, IntPtr availableframerates);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetCameraId(IntPtr hCamera, out Int32 id);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetCurrentMatrix(IntPtr hCamera, Single[] matrix);

        /// <summary>
        /// Both out parameters are written by the driver, and their values are only meaningful when
        /// the call returns true.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetFormat(IntPtr hCamera, out LucamFrameFormat format, out Single frameRate);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern LucamError LucamGetLastErrorForCamera(IntPtr hCamera);

        /// <summary>
        /// The flags come back as LucamPropertyFlag, whose shared bits must be read for the
        /// specific property.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetProperty(IntPtr hCamera, LucamProperty property, out Single value, out LucamPropertyFlag flags);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern LucamStreamMode LucamGetStreamState(IntPtr hCamera, Boolean still);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetTruePixelDepth(IntPtr hCamera, out Int32 bitCount);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetVideoImageFormat(IntPtr hCamera, ref LucamImageFormat imageFormat);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetStillImageFormat(IntPtr hCamera, ref LucamImageFormat imageFormat);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamAutoRoiGet(IntPtr hCamera, out Int32 pStartX, out Int32 pStartY, out Int32 pWidth, out Int32 pHeight);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamAutoRoiSet(IntPtr hCamera, Int32 startX, Int32 startY, Int32 width, Int32 height);

        // If needed, aligns the data bits of the current
        // image that has been read or obtained depending on the
        // the alignment method current set in the LIF. Generally,
        // camera produces MSB aligned data, see camera datasheet.
        // If 8-bit formats are requested through the LIF, the pData must contain
        // at least 4-bytes per pixel i.e. (width * height * 4).
        // DirectShow encoder files are generally 16-bit-per-pixel little-endian upward
        // aligned, meaning if the bit depth is 12-bit, the most significant 4 bits
        // are always zero.
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamDataLsbAlign(IntPtr hCamera, ref LucamImageFormat pLif, Byte[] pData);

        /* Enables the subsample/bin output.
          Attempts to and enable bin mode if the camera supports that type of enabling.
          Bin property will only capture binned frames if it is actually enabled.
          Subsample property will disable any binning attempts and capture subsampled frames
          regardless of whether bin mode is properly enabled.
          Some cameras only support subsampling or binning and not frame rate control. Thus
          there is no way to verify the state of the sensor setup.
          Some binning and subsampling combinations may not be supported. Check return result
          and follow documentation. Or revert back to full resolution images and perform the subsampling/binning
          in software.
         */
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetSubsampleBinDescription(IntPtr hCamera, ref LucamSSBinDesc pDesc);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamLedSet(IntPtr hCamera, Int32 led);

        // GPIO.
        // If you enable the output for a GPIO, you can no longer read its value.
        // Also remember that enabling more than one output at the same time on the general purpose USB camera
        // might cause damage if pull-up/pull-down configuration jumpers are not the in right configuration
        // for your application

        //Enables the port(s) for output (bit mask: a '1' for a one bit value of "enableOutput" makes the corresponding port output only)
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGpioConfigure(IntPtr hCamera, Byte enableOutput);

        //Reads the GPI state of the source port (LEVELS! Only options are 0 and 1)
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGpioRead(IntPtr hCamera, out Byte gpo, out Byte gpi);

        //Writes the new state out the output port(s) (bit mask: a '1' for a one bit value of "gpo" 
        //that corresponds with an enabled output port make that port's level '1')
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGpioWrite(IntPtr hCamera, Byte gpo);

        //Deprecated: Kept for backwards compatibility only
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGpoSelect(IntPtr hCamera, Byte gpoEnable);

        /// <summary>
        /// The union at the end takes the size of its largest member, GEV, which is fifteen Int32
        /// fields plus a six-Int32 result. Pass sizeof of this whole struct to LucamQueryStats.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LucamStreamStats
        {
            public Int32 FramesCompleted;
            public Int32 FramesDropped;
            public Int32 ActualFramesDropped;
            public LucamStreamStatsUnion Stats;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LucamStreamStatsGEVResult
        {
            public Int32 ImageError;
            public Int32 MissingPackets;
            public Int32 StateError;
            public Int32 TooManyResends;
            public Int32 TooManyConsecutiveResends;
            public Int32 ResendsFailure;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LucamStreamStatsUSB
        {
            public Int32 ShortErrors;
            public Int32 XactErrors;
            public Int32 BabbleErrors;
            public Int32 OtherErrors;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LucamStreamStatsUSB2
        {
            public Int32 ShortErrors;
            public Int32 XactErrors;
            public Int32 BabbleErrors;
            public Int32 OtherErrors;
            public Int32 TransfersOutOfOrderErrors;
            public Int32 PendingFrames;
            public Int32 PendingUsbTransfers;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LucamStreamStatsGEV
        {
            public Int32 ExpectedResend;
            public Int32 LostPacket;
            public Int32 DataOverrun;
            public Int32 PartialLineMissing;
            public Int32 FullLineMissing;
            public Int32 OtherErrors;
            public Int32 ExpectedSingleResend;
            public Int32 UnexpectedResend;
            public Int32 ResendGroupRequested;
            public Int32 ResendPacketRequested;
            public Int32 IgnoredPacket;
            public Int32 RedundantPacket;
            public Int32 PacketOutOfOrder;
            public Int32 BlocksDropped;
            public Int32 BlockIDsMissing;
            public LucamStreamStatsGEVResult Result;
        }

        /// <summary>
        /// The three views share offset 0, so only the one matching the camera's interface holds
        /// meaningful counters.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct LucamStreamStatsUnion
        {
            [FieldOffset(0)]
            public LucamStreamStatsUSB USB;
            [FieldOffset(0)]
            public LucamStreamStatsUSB2 USB2;
            [FieldOffset(0)]
            public LucamStreamStatsGEV GEV;
        }

        /// <summary>
        /// stillStream is marshalled as a four-byte BOOL, and sizeofStats tells the driver how much
        /// of pStats it may fill.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Int32 LucamQueryStats(IntPtr hCamera, [MarshalAs(UnmanagedType.Bool)]bool stillStream, ref LucamStreamStats pStats, Int32 sizeofStats);

        // Initialize lens.  This zeros the "pre-moves" the lens and sets the initial focus position to 50% of max.  
        // It allows the software to track where various lenses focused using the saved value in the EEPROM.
        // Note new lenses do not need to be initialised.  New lenses will be automatically initialised the first time
        // Autofocus is run.

        // force -- TRUE will re-initalize the Lens.
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamInitAutoLens(IntPtr hCamera, Boolean force);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamSetup8bitsLUT(IntPtr hCamera, Byte[] pLut, Int32 length);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamSetup8bitsColorLUT(IntPtr hCamera, Byte[] pLut, Int32 length, Boolean applyOnRed, Boolean applyOnGreen1, Boolean applyOnGreen2, Boolean applyOnBlue);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamIsInterfacePowerSpecViolationEnabled(IntPtr hCamera, out Boolean pIsEnabled);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamOneShotAutoExposure(IntPtr hCamera, Int32 target, Int32 x, Int32 y, Int32 width, Int32 height);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamOneShotAutoGain(IntPtr hCamera, Int32 target, Int32 x, Int32 y, Int32 width, Int32 height);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamOneShotAutoIris(IntPtr hCamera, Int32 target, Int32 x, Int32 y, Int32 width, Int32 height);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamContinuousAutoExposureEnable(IntPtr hCamera, UInt16 target, Int32 startX, Int32 startY, Int32 width, Int32 height, Single lightingPeriod);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamContinuousAutoExposureDisable(IntPtr hCamera);

        // VERY fast BGR to RGB or vice-versa conversion.  Does not use RGB structs and will accept an unlocked .Net BitmapData object.
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern void LucamConvertBmp24ToRgb24(Byte[] pFrame, Int32 width, Int32 height);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamOneShotAutoWhiteBalance(IntPtr hCamera, Int32 x, Int32 y, Int32 width, Int32 height);

        //returns FALSE if the function fails.
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamOneShotAutoWhiteBalanceEx(IntPtr hCamera, Single redOverGreen, Single blueOverGreen, Int32 x, Int32 y, Int32 width, Int32 height);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPropertyRange(
                IntPtr hCamera,
                LucamProperty property,
                out Single min,
                out Single max,
                out Single def,
                out LucamPropertyFlag pFlags);

        // Drains the packets obtained by the GDI/GDI+ and other preview callbacks.  
        // This must be called in the messaging thread (the
        // thread that has called the Windows System Call GetMessage, PeekMessage, etc. repetitively in a loop )
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamDisplayPutMessageDrain(IntPtr hCamera, Int32 hWnd);
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamDisplayPutMessageDrain(IntPtr hCamera, IntPtr hWnd);

        //Obtains preview frame rate if the LucamStreamVideoControl(START_DISPLAY) has been invoked
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamQueryDisplayFrameRate(IntPtr hCamera, out Single value);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamQueryExternInterface(IntPtr hCamera, out LucamExternalInterface value);

        //Queries the format of the pixels given to RGB preview callbacks.
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamQueryRgbPreviewPixelFormat(IntPtr hCamera, out LucamPixelFormat pf);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamQueryVersion(IntPtr hCamera, out LucamVersion v);

        // Note - not all cameras support all event types
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamReadNotification(IntPtr hCamera, LucamEvent eventId, out Int32 pSeverity, Byte[] buffer, Int32 sizeOfBuffer);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamReadRegister(IntPtr hCamera, Int32 address, Int32 n, Int32[] values);

        /// <summary>
        /// hEvent is marshalled from a SafeWaitHandle, which stays referenced for the duration of
        /// the call. The returned IntPtr is what LucamUnregisterEventNotification expects.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern IntPtr LucamRegisterEventNotification(IntPtr hCamera, LucamEvent eventId, Microsoft.Win32.SafeHandles.SafeWaitHandle hEvent);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamRemoveRgbPreviewCallback(IntPtr hCamera, Int32 callbackId);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamRemoveSnapshotCallback(IntPtr hCamera, Int32 callbackId);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamRemoveStreamingCallback(IntPtr hCamera, Int32 callbackId);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamSetFormat(IntPtr hCamera, ref LucamFrameFormat format, Single frameRate);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamSetProperty(IntPtr hCamera, LucamProperty property, Single value, LucamPropertyFlag flags);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamSetTriggerMode(IntPtr hCamera, Boolean useHwTrigger);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamSetupCustomMatrix(IntPtr hCamera, Single[] matrix);

        /// <summary>
        /// hWnd is Int64 in this overload and IntPtr in the next. Both pass the window handle as a
        /// pointer-sized or wider value.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamStreamVideoControl(IntPtr hCamera, LucamStreamMode controlType, Int64 hWnd);
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamStreamVideoControl(IntPtr hCamera, LucamStreamMode controlType, IntPtr hWnd);

        /// <summary>
        /// The file name is passed as UTF-16. The Int32 hWnd form truncates 64-bit handles, while
        /// the IntPtr form keeps them whole.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", CharSet = CharSet.Unicode)]
        public static extern Boolean LucamStreamVideoControlAVI(IntPtr hCamera, LucamStreamMode controlType, String fileName, Int32 hWnd);
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", CharSet = CharSet.Unicode)]
        public static extern Boolean LucamStreamVideoControlAVI(IntPtr hCamera, LucamStreamMode controlType, String fileName, IntPtr hWnd);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamTriggerFastFrame(IntPtr hCamera);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamCancelTakeFastFrame(IntPtr hCamera);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamCancelTakeVideo(IntPtr hCamera);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamUnregisterEventNotification(IntPtr hCamera, IntPtr hRegistration);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamWriteRegister(IntPtr hCamera, Int32 address, Int32 n, Int32[] values);

        /// <summary>
        /// The returned Int32 is the handle that LucamTakeSynchronousSnapshots and
        /// LucamDisableSynchronousSnapshots take. buffers must hold one pointer per camera.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Int32 LucamEnableSynchronousSnapshots(Int32 numberOfCameras, IntPtr[] handles, IntPtr[] settings);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamTakeSynchronousSnapshots(Int32 syncSnapshotHandle, IntPtr[] buffers);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamDisableSynchronousSnapshots(Int32 syncSnapshotHandle);

        // AVI functions
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", CharSet = CharSet.Unicode)]
        public static extern IntPtr LucamPreviewAVIOpen(String fileName);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPreviewAVIClose(IntPtr handle);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPreviewAVIControl(IntPtr handle, LucamAviStreamMode controlType, Int32 hWnd);
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPreviewAVIControl(IntPtr handle, LucamAviStreamMode controlType, IntPtr hWnd);

        /// <summary>
        /// The duration comes back split across four Int64 parts: minutes, seconds, milliseconds
        /// and microseconds.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPreviewAVIGetDuration(IntPtr handle, out Int64 minutes, out Int64 seconds, out Int64 milliSeconds, out Int64 microSeconds);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPreviewAVIGetFrameCount(IntPtr handle, out Int64 frameCount);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPreviewAVIGetFrameRate(IntPtr handle, out Single frameRate);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPreviewAVIGetPositionTime(IntPtr handle, out Int64 minutes, out Int64 seconds, out Int64 milliSeconds, out Int64 microSeconds);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPreviewAVIGetPositionFrame(IntPtr handle, out Int64 positionCurrentFrame);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPreviewAVISetPositionTime(IntPtr handle, Int64 minutes, Int64 seconds, Int64 milliSeconds, Int64 microSeconds);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPreviewAVISetPositionFrame(IntPtr handle, Int64 frame);

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamPreviewAVIGetFormat(IntPtr handle, out Int32 width, out Int32 height, out LucamAviFileType fileType, out Int32 bitDepth);

        //  Obsolete function – use LucamSaveImageEx instead
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        [Obsolete("Use LucamSaveImageEx().")]
        public static extern Boolean LucamSaveImage(Int32 width, Int32 height, LucamPixelFormat pf, Byte[] data, String filename);
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        [Obsolete("Use LucamSaveImageEx().")]
        public static extern Boolean LucamSaveImage(Int32 width, Int32 height, LucamPixelFormat pf, UInt16[] data, String filename);
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        [Obsolete("Use LucamSaveImageEx().")]
        public static extern Boolean LucamSaveImage(Int32 width, Int32 height, LucamPixelFormat pf, IntPtr data, String filename);


        /// <summary>
        /// The filename uses the default ANSI marshalling, and data must match width, height and
        /// pf.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamSaveImageEx(IntPtr hCamera, Int32 width, Int32 height, LucamPixelFormat pf, Byte[] data, String filename);
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamSaveImageEx(IntPtr hCamera, Int32 width, Int32 height, LucamPixelFormat pf, UInt16[] data, String filename);
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamSaveImageEx(IntPtr hCamera, Int32 width, Int32 height, LucamPixelFormat pf, IntPtr data, String filename);

        // Saves data out to DIB, handles padding to DIB boundaries.
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", CharSet = CharSet.Unicode)]
        public static extern Boolean LucamSaveImageW(Int32 width, Int32 height, LucamPixelFormat pixelFormat, IntPtr pData, String pFilename);

        /// <summary>
        /// pixelFormat is a plain Int32 here, not LucamPixelFormat.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi", CharSet = CharSet.Unicode)]
        public static extern Boolean LucamSaveImageWEx(IntPtr hCamera, Int32 width, Int32 height, Int32 pixelFormat, IntPtr pData, String pFilename);

        //----------------------------------------------------------
        // Obtains dual-tap camera calibration
        // gain-factor in order to reduce the vertical banding
        // artifact:
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetDualGainFactor(IntPtr hCamera, out Byte pValue);

        // LucamSetDualGainFactor sets dual-tap camera calibration
        // gain-factor in order to reduce the vertical banding
        // artifact.
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamSetDualGainFactor(IntPtr hCamera, Byte value);

        /// <summary>
        // *
        // * Returns the number of hardware timestamp ticks per second.
        // * With this value you can convert the value (which is always a count of ticks)
        // * of the pTimestamp parameter of the LucamGetTimestamp function
        // * to seconds because timestamp [in seconds] = value * (1/<hardware timestamp frequency>).
        // *
        // * @param hCamera The handle to an open Lucam camera.
        // * @param pTimestampTickFrequency Output parameter. If the function succeeds, this parameter contains
        // * the hardware timestamp frequency in ticks [per second].
        // *
        // * @return TRUE if the function succeeds.
        // * @return FALSE if the function fails.
        // */
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetTimestampFrequency(IntPtr hCamera, out UInt64 pTimestampTickFrequency);

        /// <summary>
        // *
        // * Returns the hardware timestamp of the most recently captured frame.
        // *
        // * Requirements:
        // *  - Enable the timestamp [LucamEnableTimestamp(..., true)].
        // *
        // * @param hCamera The handle to an open Lucam camera.
        // * @param pTimestamp Output parameter. If the function succeeds, this parameter contains
        // * a timestamp in ticks since last LucamEnableTimestamp() call.
        // *
        // * @return TRUE if the function succeeds.
        // * @return FALSE if the function fails.
        // */
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetTimestamp(IntPtr hCamera, out UInt64 pTimestamp);

        /// <summary>
        // *
        // * Sets the hardware timestamp.
        // *
        // * @param hCamera The handle to an open Lucam camera.
        // * @param uTimestamp New timestamp to set.
        // *
        // * @return TRUE if the function succeeds.
        // * @return FALSE if the function fails.
        // */

        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamSetTimestamp(IntPtr hCamera, UInt64 timestamp);

        /// <summary>
        // *
        // * Enables or disables hardware timestamping. This function resets the timestamp
        // * counter to zero. See also (LucamGetTimestamp,LucamSetTimestamp).
        // *
        // * @param hCamera The handle to an open Lucam camera.
        // * @param enable TRUE to enable and FALSE to disable hardware timestamping.
        // *
        // * @return TRUE if the function succeeds.
        // * @return FALSE if the function fails.
        // */
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamEnableTimestamp(IntPtr hCamera, Boolean enable);

        /// <summary>
        // *
        // * Returns whether or not the hardware timestamping is currently enabled.
        // *
        // * @param hCamera The handle to an open Lucam camera.
        // * @param pEnabled Output parameter. TRUE if hardware timestamping is enabled.
        // *
        // * @return TRUE if the function succeeds.
        // * @return FALSE if the function fails.
        // */
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamIsTimestampEnabled(IntPtr hCamera, out Boolean pIsEnabled);

        /// <summary>
        // *
        // * Extracts the hardware timestamp from the embedded (image) meta data.
        // * See also (LucamGetTimestamp).
        // *
        // * @param hCamera The handle to an open Lucam camera.
        // * @param pImage Frame buffer. Pointer to the memory where the frame
        // * buffer is located.
        // * @param lif LIF of the buffer in pImage.
        // * @param metaDataIndex The meta data index.
        // * @param pTimestamp Output parameter. If the function succeeds, this parameter contains
        // * a timestamp in ticks (see LucamGetTimestampFrequency()).
        // *
        // * @return TRUE if the function succeeds.
        // * @return FALSE if the function fails.
        // */
        /// </summary>

        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LucamGetMetadata(
            IntPtr hCamera,
            Byte[] pImageBuffer,
            ref LucamImageFormat pFormat,
            Int32 metaDataIndex,
            out UInt64 pTimeStamp);

        /// <summary>
        /// cameraMac and hostMac are [Out] arrays filled by the driver, so the caller allocates
        /// them at the size the driver writes.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LgcamGetIPConfiguration(Int32 index, [Out] Byte[] cameraMac,
            out LgcamIPConfiguration cameraConfiguration, [Out] Byte[] hostMac, out LgcamIPConfiguration hostConfiguration);

        /// <summary>
        /// The configuration is passed by ref so the driver can read it as a pointer. The three
        /// fields are raw UInt32 values.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("lucamapi")]
        public static extern Boolean LgcamSetIPConfiguration(Int32 index, ref LgcamIPConfiguration cameraConfiguration);
    }
}
