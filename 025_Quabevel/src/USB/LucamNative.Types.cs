/*
 * Defines the flag sets, enumerations and structs that the lucamapi declarations pass in and out.
 * Field order and explicit offsets fix the byte layout native calls see, so sizes such as 28 for
 * LucamFrameFormat, 52 for LucamImageFormat and 92 for LucamSnapshot depend on every field staying
 * where it is. Several enums give one value more than one name, so Enum.ToString cannot tell the
 * aliases apart, and a switch can list only one of them. LucamVersion and LucamFrameFormat add
 * managed helpers that decode packed versions and convert to geometry types without changing their
 * layout.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Quabevel.USB
{
    public static partial class LucamNative
    {
        /// <summary>
        /// The values combine with the | operator. HasFlag(NONE) is always true because NONE is 0,
        /// so test bits with &amp; instead.
        /// </summary>
        [Flags]
        public enum LucamPropertyFlag : uint
        {
            NONE = 0x00000000, /* used for passing no flagd         */
            /// <summary>
            /// USE shares 0x80000000 with LITTLE_ENDIAN, so a stored value cannot show which name
            /// was meant.
            /// </summary>
            USE = 0x80000000, /* should write into chip            */
            LITTLE_ENDIAN = 0x80000000, /* little endian                     */
            /// <summary>
            /// HW_ENABLE, AUTO and MASTER are the same bit, 0x40000000.
            /// STROBE_FROM_START_OF_EXPOSURE and BACKLASH_COMPENSATION likewise share 0x20000000.
            /// </summary>
            HW_ENABLE = 0x40000000, /* enable hardware interpretation    */
            AUTO = 0x40000000, /* enable device                     */
            MASTER = 0x40000000, /* Use phase offsets from master     */
            STROBE_FROM_START_OF_EXPOSURE = 0x20000000,
            BACKLASH_COMPENSATION = 0x20000000,
            POLARITY = 0x10000000,
            MEMORY_READBACK = 0x08000000, /* read back via memory              */
            USE_FOR_SNAPSHOTS = 0x04000000, /* use this when taking snapshots    */
            SW_TRIGGER = 0x00200000,
            ALTERNATE = 0x00080000, /* only use alternate video, use with VIDEO_TRIGGER */
            UNKNOWN_MAXIMUM = 0x00020000, /* max is not stored                 */
            UNKNOWN_MINIMUM = 0x00010000, /* minimum is not stored             */
            /// <summary>
            /// READONLY shares 0x00010000 with UNKNOWN_MINIMUM, so a flags value with that bit set
            /// reads as both.
            /// </summary>
            READONLY = 0x00010000, /* property is read only */
            /// <summary>
            /// BUSY (0x00040000) lies numerically between UNKNOWN_MAXIMUM and ALTERNATE even though
            /// it is listed after them. Declaration order has no effect on the values.
            /// </summary>
            BUSY = 0x00040000,
            /// <summary>
            /// The four low bits name colour channels: RED | GREEN1 | GREEN2 | BLUE = 0xF.
            /// </summary>
            RED = 0x00000001,
            GREEN1 = 0x00000002,
            GREEN2 = 0x00000004,
            BLUE = 0x00000008,
            all = 0xFFFFFFFF /* every flag bit, the default mask of GetPropertyFlags */
        }

        /// <summary>
        /// These are the UInt32 ids that LucamGetProperty, LucamSetProperty and LucamPropertyRange
        /// take. The values are not contiguous, and some names share a value.
        /// </summary>
        public enum LucamProperty : UInt32
        {
            /* Standard Control Types */
            BRIGHTNESS = 0,
            CONTRAST = 1,
            HUE = 2,
            SATURATION = 3,
            SHARPNESS = 4,
            GAMMA = 5,
            PAN = 16, /* Pan control */
            TILT = 17, /* Tilt control */
            ROLL = 18, /* Roll Control */
            ZOOM = 19, /* Zoom control */
            EXPOSURE = 20, /* Exposure - normal units are milliseconds */
            IRIS = 21, /* Auto-iris control */
            FOCUS = 22, /* Absolute focus control motor position */

            /* Shutter Control */
            GAIN = 40, /* Exposure gain */
            GAIN_RED = 41, /* Exposure gain for red component */
            GAIN_BLUE = 42, /* Exposure gain for blue component */
            GAIN_GREEN1 = 43, /* Exposure gain for green 1 component (Green rows) */
            GAIN_GREEN2 = 44, /* Exposure gain for green 2 component (Blue rows) */
            /// <summary>
            /// No single offset maps the video gain ids to the still ones. GAIN_RED 41 maps to
            /// STILL_GAIN_RED 52 (+11), but GAIN_BLUE 42 maps to STILL_GAIN_BLUE 55 (+13), because
            /// blue comes last in the still group.
            /// </summary>
            STILL_EXPOSURE = 50, /* Exposure for still (snapshot) mode. */
            STILL_GAIN = 51, /* Exposure gain for still (snapshot) mode */
            STILL_GAIN_RED = 52, /* Exposure gain for red component for still (snapshot) mode */
            STILL_GAIN_GREEN1 = 53, /* Exposure gain for green 1 component for still (snapshot) mode */
            STILL_GAIN_GREEN2 = 54, /* Exposure gain for green 2 component for still (snapshot) mode */
            STILL_GAIN_BLUE = 55, /* Exposure gain for blue component for still (snapshot) mode */
            DEMOSAICING_METHOD = 64, /* Algorithm used to interpolate missing colors */
            CORRECTION_MATRIX = 65, /* Type of color correction after demosaicing algorithm */
            FLIPPING = 66, /* Flipping format applied to image */
            DIGITAL_WHITEBALANCE_U = 69, /* Chrominance like adjustment component */
            DIGITAL_WHITEBALANCE_V = 70, /* Chrominance like adjustment component */
            DIGITAL_GAIN = 71, /* Greyscale gain component */
            DIGITAL_GAIN_RED = 72, /* Greyscale gain component (for video, overridded when HW WB is enabled) */
            DIGITAL_GAIN_GREEN = 73, /* Greyscale gain component (for video, overridded when HW WB is enabled) */
            DIGITAL_GAIN_BLUE = 74, /* Greyscale gain component (for video, overridded when HW WB is enabled) */
            COLOR_FORMAT = 80, /* Sensor Color Format */
            MAX_WIDTH = 81, /* Camera maximum supported width */
            MAX_HEIGHT = 82, /* Camera maximum supported height */
            UNIT_WIDTH = 83, /* Sensor pixel width in nanometers */
            UNIT_HEIGHT = 84, /* Sensor pixel height in nanometers */
            ABS_FOCUS = 85, /* Focus motor in autofocus steps */
            BLACK_LEVEL = 86,

            /* for devices with knee */
            KNEE1_EXPOSURE = 0x60, // 96
            KNEE2_EXPOSURE = 0x61, // 97
            STILL_KNEE3_EXPOSURE = 0x62, // 98
            VIDEO_KNEE = 0x63, // 99

            /* for devices with multi-tap */
            STILL_KNEE1_EXPOSURE = 0x60, // 96
            /// <summary>
            /// STILL_KNEE1_EXPOSURE and STILL_KNEE2_EXPOSURE reuse 0x60 and 0x61 from
            /// KNEE1_EXPOSURE and KNEE2_EXPOSURE, and KNEE1_LEVEL reuses VIDEO_KNEE's 0x63. The two
            /// groups therefore differ only in name.
            /// </summary>
            STILL_KNEE2_EXPOSURE = 0x61, // 97
            KNEE1_LEVEL = 0x63, // 99
            THRESHOLD = 0x65, // 101
            AUTO_EXP_TARGET = 0x67, // 103

            TIMESTAMPS = 0x69, // 105
            SNAPSHOT_CLOCK_SPEED = 0x6a, // 106
            AUTO_EXP_MAXIMUM = 0x6b, // 107
            TEMPERATURE = 0x6c, // 108
            /// <summary>
            /// TRIGGER and TRIGGER_PIN are both 0x6e.
            /// </summary>
            TRIGGER = 0x6e, // 110
            TRIGGER_PIN = 0x6e, // 110
            FRAME_GATE = 0x70, // 112
            EXPOSURE_INTERVAL = 0x71, // 113
            PWM = 0x72, // 114
            MEMORY = 0x73, // 115
            STILL_STROBE_DURATION = 0x74, // 116
            FAN = 0x76, // 118

            SYNC_MODE = 0x77, // 119
            SNAPSHOT_COUNT = 0x78, // 120

            /// <summary>
            /// 0x79 and 0x7A are 121 and 122, which fill the gap between SNAPSHOT_COUNT (120) and
            /// AUTO_IRIS_MAX (123).
            /// </summary>
            LSC_X = 0x79,
            LSC_Y = 0x7A,

            AUTO_IRIS_MAX = 0x7B, // 123

            LENS_STABILIZATION = 0X7C, // 124
            VIDEO_TRIGGER = 0x7D, // 125
            VIDEO_CLOCK_SPEED = 0x7E, // 126

            KNEE2_LEVEL = 0xA3, // 163
            THRESHOLD_LOW = 0xA5, // 165
            THRESHOLD_HIGH = 0xA6, // 166
            TEMPERATURE2 = 0xA7, // 167

            LIGHT_FREQUENCY = 0xA8, // 168
            LUMINANCE = 0xA9, // 169

            AUTO_GAIN_MAXIMUM = 0xAA, // 170
            STROBE_PIN = 0xAC, // 172
            TRIGGER_MODE = 0xAD, // 173

            FOCAL_LENGTH = 0xAE, // 174
            IRIS_LATENCY = 0xAF, // 175

            TAP_CONFIGURATION = 0xB0, // 176
            STILL_TAP_CONFIGURATION = 0xB1, // 177

            MAX_FRAME_RATE = 0xB8, // 184
            /// <summary>
            /// AUTO_GAIN_MINIMUM is 0xBA (186) yet sits before STILL_LIGHTING_PHASE, which is 0xB9
            /// (185). Source order does not affect the values.
            /// </summary>
            AUTO_GAIN_MINIMUM = 0xBA, // 186
            STILL_LIGHTING_PHASE = 0xB9, // 185

            IRIS_STEPS_COUNT = 0xBC, // 188
            GAINHDR = 0xBD, // 189
            STILL_GAINHDR = 0xBE, // 190
            CAMERA_FLIPPING = 0xBF, //191

            ALTERNATE_OUTPUT = 0xC0, // 192

            /* pseudo properties for application support */
            JPEG_QUALITY = 0x0100,
            /// <summary>
            /// 257 + 1 = 258 and 257 + 2 = 259, so these follow JPEG_QUALITY (0x0100 = 256) with
            /// 257 left unnamed.
            /// </summary>
            HOST_AUTO_WB_ALGORITHM = 257 + 1,
            HOST_AUTO_EX_ALGORITHM = 257 + 2, //259

            /* not real properties but allow me to get and set ip configurations */
            GEV_IPCONFIG_LLA = 0x200, // 512
            GEV_IPCONFIG_DHCP = 0x201, // 513
            GEV_IPCONFIG_PERSISTENT = 0x202, // 514
            GEV_IPCONFIG_PERSISTENT_IPADDRESS = 0x203, // 515
            GEV_IPCONFIG_PERSISTENT_SUBNETMASK = 0x204, // 516
            GEV_IPCONFIG_PERSISTENT_DEFAULTGATEWAY = 0x205, // 517

            /* Set cable length for GigE camera */
            GEV_SCPD = 0x206, // 518

            /// <summary>
            /// The pseudo ids run from 0x0400 (1024) to 0x0403 (1027).
            /// </summary>
            PSEUDO_LENS_APERTURE = 0x0400,
            PSEUDO_FRAME_RATE = 0x0401,
            PSEUDO_PIXEL_FORMAT = 0x0402,
            PSEUDO_BLACK_LEVEL8 = 0x0403,
        }

        /// <summary>
        /// Stored as a 4-byte int in LucamConversion and LucamConversionParams. Values 4 to 7 have
        /// no name.
        /// </summary>
        public enum LucamDemosaicMethod
        {
            NONE = 0, /* Takes first green and red pixel for greenAtRed, first green and blue pixels for greenAtBlue.  Very fast. */
            FAST = 1, /* Linear when possible, which is when there are four samples possible (all but edges) */
            HIGH_QUALITY = 2, /* Linear when horizontalEdge == verticalEdge, one of the greens when |horizontalEdge - verticalEdge| / (horizontalEdge + verticalEdge) > threshold */
            HIGHER_QUALITY = 3, /* Switches to bicubic at edges */
            SIMPLE = 8, /* No interpolation, just pairs for 2x subsampling */
        }

        /// <summary>
        /// Also stored as a 4-byte int. Ids 7 to 13 have no name.
        /// </summary>
        public enum LucamCorrectionMatrix
        {
            NONE = 0,
            FLUORESCENT = 1,
            DAYLIGHT = 2,
            INCANDESCENT = 3,
            XENON_FLASH = 4,
            HALOGEN = 5,
            LED = 6,
            IDENTITY = 14,  /* No white balance, tone curve, or correction. */
            CUSTOM = 15,    /* used to access lucamConvertSetCorrectionMatrix() */
        }

        /// <summary>
        /// XY = 3 equals X | Y, though this enum is not marked [Flags].
        /// </summary>
        public enum LucamFlippingFormat
        {
            NONE = 0,
            X = 1, /* Horizontal */
            Y = 2, /* Vertical */
            XY = 3,
        }

        /// <summary>
        /// The values are the single bits 1, 2, 4 and 8, not the multipliers in the names. X6 is 4,
        /// so pass the member rather than a literal number.
        /// </summary>
        public enum LucamDeltaPixMode : UInt32
        {
            X2 = 1, /* Delta pixel has 2x adja. multiplication */
            X4 = 2, /* Delta pixel has 4x adja. multiplication */
            X6 = 4, /* Delta pixel has 6x adja. multiplication */
            X8 = 8, /* Delta pixel has 8x adja. multiplication */
        }

        /// <summary>
        /// uint-sized, so it takes 4 bytes inside LucamFrameFormat and LucamImageFormat. Values run
        /// from 0 to 7.
        /// </summary>
        public enum LucamPixelFormat : uint
        {
            PF_8 = 0,
            PF_16 = 1,
            PF_24 = 2,
            PF_YUV422 = 3,
            PF_COUNT = 4,
            PF_FILTER = 5,
            PF_32 = 6,
            PF_48 = 7,
        }

        /// <summary>
        /// Passed to LucamStreamVideoControl and returned by LucamGetStreamState. Value 4 has no
        /// name.
        /// </summary>
        public enum LucamStreamMode : uint
        {
            STOP_STREAMING = 0,
            START_STREAMING = 1,
            START_DISPLAY = 2,
            PAUSE_STREAM = 3,
            START_GDISTREAM = 5, /* used for starting a gdi based stream, */
            START_RGBSTREAM = 6 /* used for starting a gdi+ stream that does RGB24 format conversions for every frame */
        }

        public enum LucamColorFormat
        {
            MONO = 0,
            BAYER_RGGB = 8,
            BAYER_GRBG = 9,
            BAYER_GBRG = 10,
            BAYER_BGGR = 11,
            BAYER_CYYM = 16,
            BAYER_YCMY = 17,
            BAYER_YMCY = 18,
            BAYER_MYYC = 19,
        }

        /// <summary>
        /// Passed to LucamRegisterEventNotification and LucamReadNotification. DEFAULT is 0, so a
        /// zero-initialised LucamEvent already holds it.
        /// </summary>
        public enum LucamEvent
        {
            DEFAULT = 0x00, /* default event argument of ReadNotification (value assumed: 0) */
            START_OF_READOUT = 0x02,
            DEVICE_NOTIFICATION = 0x08,
            POWER_BUTTON = 0x0b,
            CAPTURE_BUTTON = 0x0c,
            WB_BUTTON = 0x0d,
            DEVICE_SURPRISE_REMOVAL = 0x20
        }

        /// <summary>
        /// int-backed, with values consecutive from 0x00 to 0x70. A code outside that range still
        /// casts to LucamError and prints as its number.
        /// </summary>
        public enum LucamError
        {
            NoError = 0x00,
            NoSuchIndex = 0x01,
            SnapshotNotSupported = 0x02,
            InvalidPixelFormat = 0x03,
            SubsamplingZero = 0x04,
            Busy = 0x05,
            FailedToSetSubsampling = 0x06,
            FailedToSetStartPosition = 0x07,
            PixelFormatNotSupported = 0x08,
            InvalidFrameFormat = 0x09,
            PreparationFailed = 0x0a,
            CannotRun = 0x0b,
            NoTriggerControl = 0x0c,
            NoPin = 0x0d,
            NotRunning = 0x0e,
            TriggerFailed = 0x0f,
            CannotSetupFrameFormat = 0x10,
            DirectShowInitError = 0x11,
            CameraNotFound = 0x12,
            Timeout = 0x13,
            PropertyUnknown = 0x14,
            PropertyUnsupported = 0x15,
            PropertyAccessFailed = 0x16,
            LucustomNotFound = 0x17,
            PreviewNotRunning = 0x18,
            LutfNotLoaded = 0x19,
            DirectShowError = 0x1a,
            NoMoreCallbacks = 0x1b,
            UndeterminedFrameFormat = 0x1c,
            InvalidParameter = 0x1d,
            NotEnoughResources = 0x1e,
            NoSuchConversion = 0x1f,
            ParameterNotWithinBoundaries = 0x20,
            BadFileIo = 0x21,
            GdiplusNotFound = 0x22,
            GdiplusError = 0x23,
            UnknownFormatType = 0x24,
            FailedCreateDisplay = 0x25,
            DpLibNotFound = 0x26,
            DpCmdNotSupported = 0x27,
            DpCmdUnknown = 0x28,
            NotWhilePaused = 0x29,
            CaptureFailed = 0x2a,
            DpError = 0x2b,
            NoSuchFrameRate = 0x2c,
            InvalidTarget = 0x2d,
            FrameTooDark = 0x2e,
            KsPropertySetNotFound = 0x2f,
            Cancelled = 0x30,
            KsControlNotSupported = 0x31,
            EventNotSupported = 0x32,
            NoPreview = 0x33,
            SetPositionFailed = 0x34,
            NoFrameRateList = 0x35,
            FrameRateInconsistent = 0x36,
            CameraNotConfiguredForCmd = 0x37,
            GraphNotReady = 0x38,
            CallbackSetupError = 0x39,
            InvalidTriggerMode = 0x3A,
            NotFound = 0x3B,
            PermanentBufferNotSupported = 0x3C,
            EepromWriteFailed = 0x3D,
            UnknownFileType = 0x3E,
            EventIdNotSupported = 0x3F,
            EepromCorrupted = 0x40,
            SectionTooBig = 0x41,
            FrameTooBright = 0x42,
            NoCorrectionMatrix = 0x43,
            UnknownCameraModel = 0x44,
            ApiTooOld = 0x45,
            SaturationZero = 0x46,
            AlreadyInitialised = 0x47,
            SameInputAndOutputFile = 0x48,
            FileConversionFailed = 0x49,
            FileAlreadyConverted = 0x4a,
            PropertyPageNotSupported = 0x4b,
            PropertyPageCreationFailed = 0x4c,
            DirectShowFilterNotInstalled = 0x4d,
            IndividualLutNotAvailable = 0x4e,
            UnexpectedError = 0x4f,
            StreamingStopped = 0x50,
            MustBeInSwTriggerMode = 0x51,
            TargetFlaky = 0x52,
            AutoLensUninitialized = 0x53,
            LensNotInstalled = 0x54,
            UnknownError = 0x55,
            FocusNoFeedbackError = 0x56,
            LutfTooOld = 0x57,
            UnknownAviFormat = 0x58,
            UnknownAviType = 0x59,
            InvalidAviConversion = 0x5a,
            SeekFailed = 0x5b,
            AviRunning = 0x5c,
            CameraAlreadyOpened = 0x5d,
            NoSubsampledHighRes = 0x5e,
            OnlyOnMonochrome = 0x5f,
            No8bppTo48bpp = 0x60,
            Lut8Obsolete = 0x61,
            FunctionNotSupported = 0x62,
            LucamRetryLimitReached = 0x63,
            LucamLgDeviceError = 0x64,
            LucamInvalidIpConfiguration = 0x65,
            LucamInvalidLicense = 0x66,
            LucamNoSystemEnumerator = 0x67,
            LucamBusEnumeratorNotInstalled = 0x68,
            LucamUnknownExternInterface = 0x69,
            LucamInterfaceDriverNotInstalled = 0x6A,
            LucamCameraDriverNotInstalled = 0x6B,
            LucamCameraDriverInstallInProgress = 0x6C,
            LucamLucamapiDotDllNotFound = 0x6D,
            LucamLucamapiProcedureNotFound = 0x6E,
            LucamPropertyNotEnumeratable = 0x6F,
            LucamPropertyNotBufferable = 0x70,
        }

        /// <summary>
        /// uint values 1 to 5, passed to LucamSelectExternInterface and returned by
        /// LucamQueryExternInterface. 0 has no name.
        /// </summary>
        public enum LucamExternalInterface : uint
        {
            USB1 = 0x00000001,
            USB2 = 0x00000002,
            USB3 = 0x00000003,
            GIGEVISION = 0x00000004,
            LSGEV = 0x00000005,
        }

        /// <summary>
        /// The type of LucamSnapshot.ShutterType at offset 68. The LucamSnapshot constructor sets
        /// GlobalShutter (0).
        /// </summary>
        public enum LucamShutterType
        {
            GlobalShutter = 0,
            RollingShutter = 1,
        }

        /// <summary>
        /// No member has the value 3.
        /// </summary>
        public enum LucamTapConfiguration
        {
            SINGLE = 0, // Interleaved one tap
            DUAL = 1, // Interleaved two taps
            DUAL_1X2 = 2, // Progressive two tap
            QUAD = 4, // Progressive four tap
        }

        /// <summary>
        /// Read and written by LucamGetHdrMode and LucamSetHdrMode. The value 4 has no name.
        /// </summary>
        public enum LucamHdrMode
        {
            HDR_DISABLED = 0,
            HDR_ENABLED_PRIMARY_IMAGE = 1,
            HDR_ENABLED_SECONDARY_IMAGE = 2,
            HDR_ENABLED_MERGED_IMAGE = 3,
            HDR_PIECEWISE_LINEAR_RESPONSE = 5,
        }

        /// <summary>
        /// Six 4-byte integer fields in sequence make 24 bytes. The struct is blittable, so
        /// LucamEnumCameras fills an array of it in place. The private raw fields still take part
        /// in marshaling, and the properties below only decode them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LucamVersion
        {
            private Int32 rawFirmwareVersion;
            private Int32 rawFpgaVersion;
            private Int32 rawApiVersion;
            private Int32 rawDriverVersion;
            public UInt32 SerialNumber;
            public Int32 CameraId;
            /// <summary>
            /// Takes bits 8 to 15 as major and 0 to 7 as minor, ignoring the upper 16 bits, so raw
            /// 0x00000203 gives 2.3. The masks keep each part between 0 and 255, so System.Version
            /// never receives a negative component, which it would reject.
            /// </summary>
            public System.Version FirmwareVersion { get { return new System.Version((rawFirmwareVersion >> 8) & 0xFF, rawFirmwareVersion & 0xFF); } }
            public System.Version FpgaVersion { get { return new System.Version((rawFpgaVersion >> 8) & 0xFF, rawFpgaVersion & 0xFF); } }
            /// <summary>
            /// Splits all four bytes from high to low, so 0x01020304 gives 1.2.3.4.
            /// </summary>
            public System.Version ApiVersion { get { return new System.Version((rawApiVersion >> 24) & 0xff, (rawApiVersion >> 16) & 0xff, (rawApiVersion >> 8) & 0xff, rawApiVersion & 0xff); } }
            public System.Version DriverVersion { get { return new System.Version((rawDriverVersion >> 24) & 0xff, (rawDriverVersion >> 16) & 0xff, (rawDriverVersion >> 8) & 0xff, rawDriverVersion & 0xff); } }

            public override string ToString()
            {
                // Serials above 99999999 print as eight hex digits in colon pairs after a fixed
                // "xx:xx:" prefix, so 305419896 (0x12345678) gives xx:xx:12:34:56:78. X8 always
                // yields exactly eight digits for a UInt32, so the Substring calls stay in range.
                if (SerialNumber > 99999999)
                {
                    var t = String.Format("{0:X8}", SerialNumber);
                    return String.Format("xx:xx:{0}:{1}:{2}:{3}", t.Substring(0, 2), t.Substring(2, 2), t.Substring(4, 2), t.Substring(6, 2));
                }
                // Smaller serials print in decimal, with CameraId as at least four hex digits:
                // serial 1234 and id 0x49C give "1234 (0x049C)".
                return String.Format("{0} (0x{1:X4})", SerialNumber, CameraId);
            }

            /// <summary>
            /// Builds a CRLF-separated report in which each version line shows the raw field as
            /// eight hex digits, followed by the decoded version, for example "00000203 (2.3)".
            /// </summary>
            public String Format()
            {
                var ret = "";
                ret += String.Format("Serial Number:    {0}\r\n", SerialNumber);
                ret += String.Format("Camera Device ID: {0:X4}\r\n", CameraId);
                ret += "\r\n";
                ret += String.Format("Firmware Version: {0:X8} ({1})\r\n", rawFirmwareVersion, FirmwareVersion);
                ret += String.Format("FPGA Version:     {0:X8} ({1})\r\n", rawFpgaVersion, FpgaVersion);
                ret += String.Format("API Version:      {0:X8} ({1})\r\n", rawApiVersion, ApiVersion);
                ret += String.Format("Driver Version:   {0:X8} ({1})\r\n", rawDriverVersion, DriverVersion);
                return ret;
            }
        }

        /// <summary>
        /// UInt16, so each flag fills the 2 bytes after a SubSample field in LucamFrameFormat.
        /// </summary>
        [Flags]
        public enum LucamFrameFormatFlag : UInt16
        {
            Binning = 0x1,
        };

        /// <summary>
        /// Four Int32 fields, a 4-byte pixel format and two Int16/UInt16 pairs give 16 + 4 + 8 = 28
        /// bytes, which is why LucamSnapshot puts ShutterType at 40 + 28 = 68. Every field is
        /// blittable, so a ref argument is pinned rather than copied.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LucamFrameFormat
        {
            public Int32 X;
            public Int32 Y;
            public Int32 Width;
            public Int32 Height;
            public LucamPixelFormat PixelFormat;
            public Int16 SubSampleX;
            public LucamFrameFormatFlag FlagsX;
            public Int16 SubSampleY;
            public LucamFrameFormatFlag FlagsY;

            /// <summary>
            /// Starts with subsample 1 on both axes and no flags. A default-constructed struct
            /// would hold 0 in SubSampleX and SubSampleY instead.
            /// </summary>
            public LucamFrameFormat(int x, int y, int width, int height, LucamPixelFormat pf)
            {
                X = x; Y = y; Width = width; Height = height; PixelFormat = pf;
                SubSampleX = 1; SubSampleY = 1;
                FlagsX = 0; FlagsY = 0;
            }

            /// <summary>
            /// The setter copies X, Y, Width and Height and leaves the pixel format, subsampling
            /// and flags untouched.
            /// </summary>
            public Geometry.Rectangle ROI { get { return new Geometry.Rectangle(X, Y, Width, Height); } set { X = value.X; Y = value.Y; Width = value.Width; Height = value.Height; } }
            public Geometry.Point Location { get { return new Geometry.Point(X, Y); } set { X = value.X; Y = value.Y; } }
            public Geometry.Size Size { get { return new Geometry.Size(Width, Height); } set { Width = value.Width; Height = value.Height; } }

            // Legacy interface.
            public Int16 BinningX { get { return SubSampleX; } set { SubSampleX = value; } }
            /// <summary>
            /// BinningX and BinningY read and write SubSampleX and SubSampleY directly. Setting
            /// them does not set LucamFrameFormatFlag.Binning, which is stored separately in FlagsX
            /// and FlagsY.
            /// </summary>
            public Int16 BinningY { get { return SubSampleY; } set { SubSampleY = value; } }

            /// <summary>
            /// == and != use the inherited ValueType.Equals, which compares every field. The same
            /// ROI with a different subsampling, flag or pixel format is therefore unequal.
            /// </summary>
            public static bool operator ==(LucamFrameFormat x, LucamFrameFormat y) { return x.Equals(y); }
            public static bool operator !=(LucamFrameFormat x, LucamFrameFormat y) { return !x.Equals(y); }
            public override String ToString() { return String.Format("{0}, {1}", ROI, PixelFormat); }
        }

        /// <summary>
        /// Two int-sized enums make 8 bytes, blittable. The non-Ex conversion calls take it by ref.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LucamConversion
        {
            public LucamDemosaicMethod DemosaicMethod;
            public LucamCorrectionMatrix CorrectionMatrix;

            public LucamConversion(LucamDemosaicMethod dm, LucamCorrectionMatrix cm) { DemosaicMethod = dm; CorrectionMatrix = cm; }
        }

        /// <summary>
        /// The Boolean fields are marshaled as 4-byte BOOLs, so the struct is not blittable, and a
        /// ref argument is copied in and copied back out.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LucamConversionParams
        {
            public Int32 Size;
            public LucamDemosaicMethod DemosaicMethod;
            public LucamCorrectionMatrix CorrectionMatrix;
            public Boolean FlipX;
            public Boolean FlipY;

            public Single Hue;
            public Single Saturation;

            /// <summary>
            /// Private, so only the constructor can set it, and it sets it to true. A default
            /// instance keeps false.
            /// </summary>
            private Boolean UseColorGainsOverWb;
            public Single DigitalGainRed;
            public Single DigitalGainGreen;
            public Single DigitalGainBlue;

            /// <summary>
            /// Defaults are hue 0, saturation 1 and unit gains. Size receives
            /// LucamConversionParamsSize (44).
            /// </summary>
            public LucamConversionParams(
                LucamDemosaicMethod dm,
                LucamCorrectionMatrix cm,
                Boolean flipX = false,
                Boolean flipY = false,
                Single hue = 0,
                Single saturation = 1,
               Single gainRed = 1, Single gainGreen = 1, Single gainBlue = 1)
            {
                Size = LucamConversionParamsSize;
                DemosaicMethod = dm; CorrectionMatrix = cm;
                FlipX = flipX; FlipY = flipY;
                Hue = hue; Saturation = saturation;
                UseColorGainsOverWb = true;
                DigitalGainRed = gainRed; DigitalGainGreen = gainGreen; DigitalGainBlue = gainBlue;
            }
        }

        /// <summary>
        /// Explicit 4-byte slots at offsets 0 to 48 make 48 + 4 = 52 bytes, which matches
        /// LucamImageFormatSize. The reserved fields hold the block at that size.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct LucamImageFormat
        {
            [FieldOffset(0)]
            public Int32 Size;
            [FieldOffset(4)]
            public Int32 Width;
            [FieldOffset(8)]
            public Int32 Height;
            [FieldOffset(12)]
            public LucamPixelFormat PixelFormat;
            [FieldOffset(16)]
            public Int32 ImageSize;
            [FieldOffset(20)]
            public Int32 reserved1;
            [FieldOffset(24)]
            public Int32 reserved2;
            [FieldOffset(28)]
            public Int32 reserved3;
            [FieldOffset(32)]
            public Int32 reserved4;
            [FieldOffset(36)]
            public Int32 reserved5;
            [FieldOffset(40)]
            public Int32 reserved6;
            [FieldOffset(44)]
            public Int32 reserved7;
            [FieldOffset(48)]
            public Int32 reserved8;
        }

        /// <summary>
        /// Ten 4-byte fields at offsets 0 to 36, the 28-byte Format at 40 and six 4-byte fields at
        /// 68 to 88 make 92 bytes. bool and Boolean are marshaled as 4-byte BOOLs, which is why
        /// each gets a 4-byte slot and why the struct is not blittable.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct LucamSnapshot
        {
            [FieldOffset(0)]
            public Single Exposure; /* Mode dependent Microseconds */
            [FieldOffset(4)]
            public Single Gain;
            [FieldOffset(8)]
            public Single GainRed;
            [FieldOffset(12)]
            public Single GainBlue;
            [FieldOffset(16)]
            public Single GainGrn1;
            [FieldOffset(20)]
            public Single GainGrn2;
            [FieldOffset(24)]
            public UInt32 StrobeFlags;
            [FieldOffset(28)]
            public Single StrobeDelay; /* Mode dependent Microseconds */
            [FieldOffset(32)]
            public bool UseHwTrigger; /* Boolean to rurn on hardware triggering */
            [FieldOffset(36)]
            public Single Timeout; /* In Milliseconds */
            [FieldOffset(40)]
            public LucamFrameFormat Format; /* Replaces x, y, width, and height */
            [FieldOffset(68)]
            public LucamShutterType ShutterType;
            [FieldOffset(72)]
            public Single ExposureDelay; /* Allows you to perform double-imaging at the cost of doubling readout time */
            [FieldOffset(76)]
            public Boolean BufferLastFrame; //Added for some cameras, HDR cameras being one.
            [FieldOffset(80)]
            public Int32 ulReserved2;
            [FieldOffset(84)]
            public Single flReserved1;
            [FieldOffset(88)]
            public Single flReserved2;

            /// <summary>
            /// A struct constructor must assign every field, so each reserved slot is set here too.
            /// The double arguments are narrowed to float.
            /// </summary>
            public LucamSnapshot(LucamPixelFormat pf, Geometry.Size size, double exposure, double gain, double rGain = 1.0, double gGain = 1.0, double bGain = 1.0, double timeout = 0, bool bufferLast = false)
            {
                Format = new LucamNative.LucamFrameFormat(0, 0, size.Width, size.Height, pf);
                Exposure = (float)exposure;
                Gain = (float)gain;
                // A timeout of 0 means one is derived: exposure 50 gives 50 + 1000 = 1050. Any
                // other value is used as given.
                Timeout = (timeout == 0) ? Exposure + 1000 : (float)timeout;
                GainBlue = (float)bGain;
                // gGain is written to both green gains.
                GainGrn1 = (float)gGain;
                GainGrn2 = (float)gGain;
                GainRed = (float)rGain;
                ExposureDelay = 0.0F;
                flReserved1 = 0.0f;
                flReserved2 = 0.0f;
                ShutterType = LucamShutterType.GlobalShutter;
                StrobeDelay = 0.0f;
                StrobeFlags = 0;
                BufferLastFrame = bufferLast;
                ulReserved2 = 0;
                UseHwTrigger = false;
            }

            public override String ToString() { return String.Format("Exposure {0:F2}, Gain {1:F2}, {2}", Exposure, Gain, Format.PixelFormat); }
        }

        /// <summary>
        /// Three UInt32 fields at offsets 0, 4 and 8 make 12 blittable bytes.
        /// LgcamGetIPConfiguration fills two of them through out parameters, and
        /// LgcamSetIPConfiguration takes one by ref.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct LgcamIPConfiguration
        {
            [FieldOffset(0)]
            public UInt32 IPAddress;
            [FieldOffset(4)]
            public UInt32 SubnetMask;
            [FieldOffset(8)]
            public UInt32 DefaultGateway;
        }

        /// <summary>
        /// Hdr and Property both start at offset 0, and Property itself begins with a header, so
        /// Hdr reads the same 16 bytes as Property.Header. The union is 28 bytes, the size of
        /// Property.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct LucamSequenceSetting
        {
            [FieldOffset(0)]
            public LucamSequenceSettingHeader Hdr;
            [FieldOffset(0)]
            public LucamSequenceSettingProperty Property;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LucamSequenceSettingHeader
        {
            public Int32 Type;
            public Int32 Size;
            public Int32 Frame;
            public Int32 Reserved;
        }

        /// <summary>
        /// A 16-byte header followed by three 4-byte fields makes 28 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LucamSequenceSettingProperty
        {
            public LucamSequenceSettingHeader Header;
            public Int32 Property;
            public Int32 Flags;
            private Single Value;
        }

        /// <summary>
        /// Six Int32 fields make 24 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LucamSequencingStatus
        {
            public Int32 MaximumFrameCountInSequence;
            public Int32 CurrentFrameCountInSequence;
            public Int32 NextFrameCount;
            public Int32 NextFrameIndexInSequence;
            public Int32 State;
            public Int32 Reserved;
        }

        /// <summary>
        /// One Byte plus 3 inline Reserved bytes fill the first 4 bytes. Then come two Int32
        /// fields, a 20-byte hash and a 64-byte name, for 4 + 8 + 20 + 64 = 96 bytes in all. The
        /// Byte[] fields are null in a default instance, and when native data is marshaled back,
        /// each one is created at its SizeConst length.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct U3VInfo
        {
            public Byte Disable;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public Byte[] Reserved;
            public Int32 XMLFileSizeStart;
            public Int32 XMLFileSizeEnd;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public Byte[] XMLSHA1Hash;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public Byte[] UserDefinedName;
        }
    }
}
