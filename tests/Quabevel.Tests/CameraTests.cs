/*
 * Drives the camera API against one simulated camera: each test instance opens camera 1, makes
 * calls through the static api and closes the handle in Dispose. Errors arrive as LucamException,
 * and ErrorOf extracts the error code so a test can assert which refusal happened. Format,
 * properties and streaming state persist in the simulation between calls, so each test sets the
 * format it needs and stops streaming before it returns. HelperTests covers Range parsing and set
 * operations and the Conversions helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Quabevel;
using Quabevel.USB;
using Xunit;
using P = Quabevel.USB.LucamNative.LucamProperty;
using PF = Quabevel.USB.LucamNative.LucamPixelFormat;
using E = Quabevel.USB.LucamNative.LucamError;

// The stand-in simulates one camera; tests that open it must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CameraTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance per test, so every test gets its own handle; the camera refuses
    /// a second open, which is why Dispose must close this one.
    /// </summary>
    readonly IntPtr h = api.CameraOpen(1);

    public void Dispose() { api.CameraClose(h); }

    /// <summary>
    /// Fails the test when no LucamException is thrown.
    /// </summary>
    static E ErrorOf(Action a) { return Assert.Throws<LucamException>(a).lucamError; }

    static readonly LucamNative.LucamConversion conv = new LucamNative.LucamConversion(LucamNative.LucamDemosaicMethod.FAST, LucamNative.LucamCorrectionMatrix.NONE);

    /// <summary>
    /// Takes an 8-bit snapshot at the current resolution, using the current exposure and red and
    /// blue gains, with one byte per pixel.
    /// </summary>
    byte[] Snapshot(out Quabevel.Geometry.Size size)
    {
        size = api.GetResolution(h);
        var raw = new byte[size.Width * size.Height];
        api.TakeSnapshot(h, new LucamNative.LucamSnapshot(PF.PF_8, size, api.GetProperty(h, P.EXPOSURE), 1,
            api.GetProperty(h, P.GAIN_RED), 1, api.GetProperty(h, P.GAIN_BLUE)), raw);
        return raw;
    }

    [Fact]
    public void EnumeratesOpensAndIdentifiesTheCamera()
    {
        var cams = api.EnumCameras();
        Assert.Single(cams);
        Assert.Equal(cams[0].SerialNumber, api.GetSerialNumber(h));
        Assert.Equal(new Version(2, 19), api.GetVersion(h).FirmwareVersion);
        Assert.True(api.IsCameraValid(h));
        Assert.Equal(E.CameraNotFound, ErrorOf(() => api.CameraOpen(2)));
        // Opening by serial number fails while this instance holds the camera.
        Assert.Equal(E.CameraAlreadyOpened, ErrorOf(() => api.CameraOpen(cams[0].SerialNumber.ToString())));
        Assert.Equal(E.CameraNotFound, ErrorOf(() => api.CameraOpen("999")));
    }

    [Fact]
    public void SetsFormatAndClosestFrameRate()
    {
        // Starts at 64,32 and covers 160 by 120 with subsampling of 2.
        var fmt = new LucamNative.LucamFrameFormat(64, 32, 160, 120, PF.PF_16) { SubSampleX = 2, SubSampleY = 2 };
        api.SetFormat(h, fmt, 30);
        Assert.True(api.GetFormat(h, out var rate) == fmt);
        Assert.Equal(30f, rate);
        // 16-bit samples carry 12 true bits starting at bit 4, and 4 + 12 fills the 16.
        Assert.Equal(12, api.GetTruePixelDepth(h));
        Assert.Equal(4, api.GetPixelFormatLsb(h));
        // 20 is not offered, so the nearest rate, 15, is set and returned.
        Assert.Equal(15f, api.SetClosestFrameRate(h, 20));
        Assert.Equal(15f, api.GetFrameRate(h));
        Assert.Equal(60f, api.SetMaximumFramerate(h));
        Assert.Throws<Exception>(() => api.SetCheckFrameRate(h, 20));   // the camera runs at 15, not 20
        fmt.Width = 400;                                                  // 64 + 400*2 > 640
        Assert.Equal(E.InvalidFrameFormat, ErrorOf(() => api.SetFormat(h, fmt, 30)));
        Assert.Equal(E.PixelFormatNotSupported, ErrorOf(() => api.SetPixelFormat(h, PF.PF_24)));
    }

    [Fact]
    public void SetsChecksAndLimitsProperties()
    {
        // SetCheckProperty returns the value read back after setting it.
        Assert.Equal(2.5f, api.SetCheckProperty(h, P.GAIN, 2.5));
        Assert.Equal(new Range<float>(1, 16), api.GetPropertyRange(h, P.GAIN));
        Assert.Equal(10f, api.GetPropertyDefault(h, P.EXPOSURE));
        api.SetCheckPropertyFlagsOn(h, P.EXPOSURE, LucamNative.LucamPropertyFlag.AUTO);
        Assert.True(api.CheckPropertyFlagsOn(h, P.EXPOSURE, LucamNative.LucamPropertyFlag.AUTO));
        Assert.True(api.IsFormatLittleEndian(h));
        Assert.True(api.IsColor(h));
        Assert.False(api.IsSupportedProperty(h, P.IRIS));

        // 17 lies above the gain range of 1 to 16.
        Assert.Equal(E.ParameterNotWithinBoundaries, ErrorOf(() => api.SetProperty(h, P.GAIN, 17)));
        // MAX_WIDTH cannot be written.
        Assert.Equal(E.PropertyAccessFailed, ErrorOf(() => api.SetProperty(h, P.MAX_WIDTH, 320)));
        // GAIN does not accept the AUTO flag.
        Assert.Equal(E.InvalidParameter, ErrorOf(() => api.SetPropertyFlags(h, P.GAIN, LucamNative.LucamPropertyFlag.AUTO)));
        // The refused calls left the gain at its earlier value of 2.5.
        Assert.Equal(2.5f, api.GetProperty(h, P.GAIN));

        // Pseudo-properties: frame rate 0 = slowest rate; pixel format as a LucamPixelFormat code.
        api.SetProperty(h, P.PSEUDO_FRAME_RATE, 0);
        // Setting 0 selects the slowest rate, which is 3.75.
        Assert.Equal(3.75f, api.GetProperty(h, P.PSEUDO_FRAME_RATE));
        api.SetCheckProperty(h, P.PSEUDO_PIXEL_FORMAT, PF.PF_16);
        Assert.Equal(PF.PF_16, api.GetPixelFormat(h));
        Assert.True(api.GetPropertyRange(h, P.PSEUDO_PIXEL_FORMAT).Contains(api.GetProperty(h, P.PSEUDO_PIXEL_FORMAT)));
        // Restoring the default brings the pixel format back to PF_8.
        api.SetPropertyDefault(h, P.PSEUDO_PIXEL_FORMAT);
        Assert.Equal(PF.PF_8, api.GetPixelFormat(h));
    }

    [Fact]
    public void TakesSnapshotConvertsAndSaves()
    {
        var raw = Snapshot(out var size);
        // RGB needs three bytes per raw pixel, and grey needs one.
        var rgb = new byte[raw.Length * 3];
        var grey = new byte[raw.Length];
        api.ConvertFrameToRgb24(h, rgb, raw, size, PF.PF_8, conv);
        api.ConvertFrameToGreyscale8(h, grey, raw, size, PF.PF_8, conv);
        // Unbalanced light is reddish: red (third byte of B,G,R) above blue. Grey lies between.
        double red = rgb.Where((b, i) => i % 3 == 2).Average(b => b), blue = rgb.Where((b, i) => i % 3 == 0).Average(b => b);
        Assert.True(red > blue * 1.5, red + " vs " + blue);
        Assert.InRange(grey.Average(b => b), blue, red);

        var file = Path.Combine(Path.GetTempPath(), "quabevel-test.bmp");
        api.SaveImageEx(h, size, PF.PF_24, rgb, file);
        var bmp = File.ReadAllBytes(file);
        File.Delete(file);
        Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bmp, 0, 2));
        // The file is a 54-byte header followed by the pixels; this only matches when every row is
        // already a multiple of four bytes, because BMP pads rows to that size.
        Assert.Equal(54 + rgb.Length, bmp.Length);
        // The .gif extension is not a known file type.
        Assert.Equal(E.UnknownFileType, ErrorOf(() => api.SaveImageEx(h, size, PF.PF_24, rgb, "x.gif")));

        var s = new LucamNative.LucamSnapshot(PF.PF_8, size, 2000, 1, timeout: 100);   // exposure longer than the timeout
        Assert.Equal(E.Timeout, ErrorOf(() => api.TakeSnapshot(h, s, raw)));
    }

    [Fact]
    public void StreamsVideoToCallback()
    {
        api.SetFormat(h, new LucamNative.LucamFrameFormat(0, 0, 160, 120, PF.PF_8), 60);
        int frames = 0, bytes = 0;
        // Keeps the last frame size and counts frames atomically, since the callback can run on
        // another thread.
        LucamNative.LucamStreamingCallback cb = (ctx, data, n) => { bytes = n; Interlocked.Increment(ref frames); };
        var id = api.AddStreamingCallback(h, cb, IntPtr.Zero);
        // TakeVideo needs a running stream.
        Assert.Equal(E.NotRunning, ErrorOf(() => api.TakeVideo(h)));
        api.StreamVideoStart(h);
        Assert.True(api.IsStreaming(h));
        // Holds two 160 by 120 frames at one byte per pixel; 19200 bytes is one frame.
        var buffer = new byte[2 * 160 * 120];
        api.TakeVideo(h, 2, buffer);
        Assert.NotEqual(buffer.Take(19200), buffer.Skip(19200));   // the pattern moves from frame to frame
        api.StreamVideoStop(h);
        api.RemoveStreamingCallback(h, id);
        // Keeps the delegate reachable until after it has been removed, so it cannot be collected
        // while still registered.
        GC.KeepAlive(cb);
        Assert.False(api.IsStreaming(h));
        Assert.True(frames >= 2);
        Assert.Equal(160 * 120, bytes);
        // After the stop, no frame may arrive within the next 50 ms.
        int after = frames;
        Thread.Sleep(50);
        Assert.Equal(after, frames);
    }

    [Fact]
    public void OneShotAutoExposureAndWhiteBalance()
    {
        api.SetFormat(h, new LucamNative.LucamFrameFormat(0, 0, 160, 120, PF.PF_8), 60);
        // White balance also needs a running stream.
        Assert.Equal(E.NotRunning, ErrorOf(() => api.OneShotAutoWhiteBalance(h)));
        api.StreamVideoStart(h);
        // The finally stops streaming even when an assert fails, so later tests find the camera
        // idle.
        try
        {
            // The default 10 ms gives a mean level near 66 in this region of the scene.
            Assert.InRange(api.OneShotAutoExposure(h, 40), 4, 8);
            api.OneShotAutoWhiteBalance(h);
        }
        finally { api.StreamVideoStop(h); }
        // White balance lowers the red gain below 1 and raises the blue gain above 1.
        Assert.True(api.GetProperty(h, P.GAIN_RED) < 1 && api.GetProperty(h, P.GAIN_BLUE) > 1);

        var raw = Snapshot(out var size);
        var rgb = new byte[raw.Length * 3];
        api.ConvertFrameToRgb24(h, rgb, raw, size, PF.PF_8, conv);
        // Takes the means of channels 0, 1 and 2, which are blue, green and red.
        double[] mean = Enumerable.Range(0, 3).Select(c => rgb.Where((b, i) => i % 3 == c).Average(b => b)).ToArray();
        // After balancing, blue and red each lie within 5 % of green.
        Assert.InRange(mean[0], mean[1] * 0.95, mean[1] * 1.05);
        Assert.InRange(mean[2], mean[1] * 0.95, mean[1] * 1.05);
    }
}

public class HelperTests
{
    [Fact]
    public void RangeParsesFormatsUnitesAndIntersects()
    {
        // Surrounding spaces are ignored, and ToString gives back the bracketed form.
        var a = Range<double>.Parse(" [1.5, 4] ");
        Assert.Equal("[1.5, 4]", a.ToString());
        // A single value with a trailing comma is the one-point range [3].
        Assert.Equal("[3]", Range<int>.Parse("3,").ToString());
        Assert.True(Range<int>.Parse("[]").IsEmpty());
        Assert.True(Range<int>.Parse("[*]").IsFull());
        // A missing closing bracket or a non-number raises FormatException.
        Assert.Throws<FormatException>(() => Range<int>.Parse("[1,2"));
        Assert.Throws<FormatException>(() => Range<int>.Parse("1,x"));

        var b = new Range<double>(3, 9);
        // The union spans both ranges, 1.5 to 9, and the intersection is their overlap, 3 to 4.
        Assert.Equal(new Range<double>(1.5, 9), a.Union(b));
        Assert.Equal(new Range<double>(3, 4), a.Intersect(b));
        // Ranges that touch at 4 meet in the single point 4, and disjoint ranges give an empty
        // one.
        Assert.Equal(new Range<double>(4), a.Intersect(new Range<double>(4, 5)));
        Assert.True(a.Intersect(new Range<double>(5, 6)).IsEmpty());
        // A union with Empty returns the same instance.
        Assert.Same(a, a.Union(Range<double>.Empty));
        Assert.Equal(new Range<int>(8, 12), Range<int>.FromTolerance(10, 2));
        // 5 % of 15 is 0.75: 14.6 is 0.4 away and passes, while 14 is 1 away and fails.
        Assert.True(Range.IsWithinPercentageOf(14.6, 15, 5));
        Assert.False(Range.IsWithinPercentageOf(14, 15, 5));
    }

    [Fact]
    public void Conversions()
    {
        // Leading spaces and a 0x prefix are accepted.
        Assert.Equal(31, Quabevel.Conversions.ToInt(" 0x1F"));
        Assert.Equal(-12, Quabevel.Conversions.ToInt("-12"));
        // Explicit0xToInt refuses hex that lacks the 0x prefix.
        Assert.Throws<Exception>(() => Quabevel.Conversions.Explicit0xToInt("1F"));
        // Reading stops at the zero byte, so the byte after it is dropped.
        Assert.Equal("AB", Quabevel.Conversions.ToString(new byte[] { 65, 66, 0, 67 }));
        // Bytes pair low byte first, and the odd last byte is ignored.
        Assert.Equal(new ushort[] { 0x1234 }, Quabevel.Conversions.LittleEndianToShort(new byte[] { 0x34, 0x12, 0x56 }));
        Assert.Equal(new byte[] { 0x34, 0x12 }, Quabevel.Conversions.ToLittleEndian(new ushort[] { 0x1234 }));
        // An octet of 300 gives null instead of throwing.
        Assert.Null(Quabevel.Conversions.ToIPAddress("300.1.1.1"));
        Assert.Equal(2.5, Quabevel.Conversions.Parse<double>("2.5"));
    }
}
