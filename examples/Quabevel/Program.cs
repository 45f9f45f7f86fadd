// Example for 025 Quabevel: drives the (simulated) USB camera through Quabevel.USB.api.
// Usage: mono Quabevel.Example.exe [output.bmp]
using System;
using System.Threading;
using Quabevel;
using Quabevel.USB;
using P = Quabevel.USB.LucamNative.LucamProperty;

static class Program
{
    static void Main(string[] args)
    {
        // 1. Enumerate and open.
        foreach (var v in api.EnumCameras()) Console.WriteLine("Camera: " + v);
        // Opening camera 2 is expected to throw LucamException, and its message is printed.
        try { api.CameraOpen(2); } catch (LucamException e) { Console.WriteLine("Camera 2: " + e.Message); }
        // Every call below uses handle h until CameraClose.
        var h = api.CameraOpen(1);
        Console.WriteLine("Serial {0}, firmware {1}", api.GetSerialNumber(h), api.GetVersion(h).FirmwareVersion);

        // 2. Format and frame rate.
        var fmt = new LucamNative.LucamFrameFormat(0, 0, 320, 240, LucamNative.LucamPixelFormat.PF_8);
        api.SetFormat(h, fmt, 30);
        // SetClosestFrameRate asks for 20 fps and prints whatever rate it returns.
        Console.WriteLine("Format {0} at {1} fps; closest to 20 fps: {2}", api.GetFormat(h), api.GetFrameRate(h), api.SetClosestFrameRate(h, 20));

        // 3. Properties.
        api.SetCheckProperty(h, P.GAIN, 2.0);
        // The range flags are cast to uint so they print as eight hex digits.
        Console.WriteLine("Gain {0} range {1}; exposure flags 0x{2:X8}", api.GetProperty(h, P.GAIN), api.GetPropertyRange(h, P.GAIN), (uint)api.GetPropertyRangeFlags(h, P.EXPOSURE));
        Console.WriteLine("Pseudo: {0} fps, pixel format {1}", api.GetProperty(h, P.PSEUDO_FRAME_RATE), (LucamNative.LucamPixelFormat)api.GetProperty(h, P.PSEUDO_PIXEL_FORMAT));
        // A gain of 100 is expected to be refused with LucamException. Gain is then reset to its
        // default either way.
        try { api.SetProperty(h, P.GAIN, 100); } catch (LucamException e) { Console.WriteLine("Gain 100: " + e.Message); }
        api.SetPropertyDefault(h, P.GAIN);

        // 4. Snapshot, conversions, file.
        var size = api.GetResolution(h);
        // The buffer holds one byte per pixel for PF_8. At 320 x 240 that is 76800 bytes, and the
        // RGB buffer below is three times that, 230400.
        var raw = new byte[size.Width * size.Height];
        api.TakeSnapshot(h, new LucamNative.LucamSnapshot(LucamNative.LucamPixelFormat.PF_8, size, 10, 1), raw);
        var conv = new LucamNative.LucamConversion(LucamNative.LucamDemosaicMethod.HIGH_QUALITY, LucamNative.LucamCorrectionMatrix.NONE);
        var rgb = new byte[raw.Length * 3];
        var grey = new byte[raw.Length];
        api.ConvertFrameToRgb24(h, rgb, raw, size, LucamNative.LucamPixelFormat.PF_8, conv);
        api.ConvertFrameToGreyscale8(h, grey, raw, size, LucamNative.LucamPixelFormat.PF_8, conv);
        var file = args.Length > 0 ? args[0] : "snapshot.bmp";
        api.SaveImageEx(h, size, LucamNative.LucamPixelFormat.PF_24, rgb, file);
        Console.WriteLine("Snapshot saved to " + file);

        // 5. Video with a streaming callback.
        int frames = 0;
        // The callback only counts frames. Interlocked keeps the count correct if the native side
        // calls it from another thread.
        LucamNative.LucamStreamingCallback cb = (ctx, data, n) => Interlocked.Increment(ref frames);
        var id = api.AddStreamingCallback(h, cb, IntPtr.Zero);
        api.StreamVideoStart(h);
        api.TakeVideo(h, 3);
        // frames is read without waiting, so the count printed depends on timing.
        Console.WriteLine("Streaming: {0}, frames so far {1}", api.IsStreaming(h), frames);

        // 6. One-shot auto exposure and white balance.
        Console.WriteLine("Auto exposure: {0:F2} ms", api.OneShotAutoExposure(h, 100));
        api.OneShotAutoWhiteBalance(h);
        Console.WriteLine("White balance: red gain {0:F2}, blue gain {1:F2}", api.GetProperty(h, P.GAIN_RED), api.GetProperty(h, P.GAIN_BLUE));
        // Streaming is stopped before the callback is removed and the camera is closed.
        api.StreamVideoStop(h);
        api.RemoveStreamingCallback(h, id);
        // Keeps the delegate alive until this point, so native code never calls a collected
        // delegate while streaming.
        GC.KeepAlive(cb);
        api.CameraClose(h);

        // 7. Managed helpers.
        var a = Range<float>.Parse("[1, 5]");
        var b = new Range<float>(3, 9);
        Console.WriteLine("{0} union {1} = {2}, intersect = {3}", a, b, a.Union(b), a.Intersect(b));
    }
}
