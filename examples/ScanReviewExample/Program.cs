// Does the host application's part for the Scan Review plug-in (020): runs the OCT engine in process on its
// simulated hardware, reaches it through 008 (BindingCode.None), and uses ScanProcessor, ScanReviewInfo,
// AngioDataProcessing, OverlayPatterns and ScanVolumeAdapter. Run it with a display (xvfb-run); it takes about
// 25 s because the last step waits for ScanProcessor's 20 s cancel timeout.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SYLELIN.OctEngine.ConnectionManager;
using SYLELIN.OctEngine.Core;
using SYLELIN.SDOCT.CDMLight;
using SYLELIN.SDOCT.Plugins.ScanReview;
using SYLELIN.SDOCT.Plugins.ScanReview.Internal;
using SYLELIN.SDOCT.ProtocolManagement;
using EngineManager = SYLELIN.OctEngine.Core.OctManager;
using OctManager = SYLELIN.OctEngine.ConnectionManager.OctManager;
using ScanDefinition = SYLELIN.SDOCT.Acquisition.SDOCTAcquisition.ScanDefinition;

/// <summary>
/// Drives the Scan Review pieces in a fixed order against the engine. It starts an HD acquisition
/// and waits for the processor's completion status, then builds the review info and a volume
/// adapter over the acquired data. Next it cancels a second acquisition while it runs, segments a
/// synthetic angio volume and renders three overlays, and last it cancels with nothing running.
/// Every status reaches Main through one event handler that feeds a blocking collection, and Main
/// drains it with timeouts, so no wait can hang for good. The processor and the session stay open
/// until the end, and the processor is closed first.
/// </summary>
static class Program
{
    static void Main()
    {
        // The config path is resolved against the program's own folder, not the working directory,
        // so the example finds OctEngine.xml wherever it is started from.
        EngineManager.Create(OctControllerType.ZOptics, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OctEngine.xml"));
        OctManager.StartSession(BindingCode.None);
        var engine = OctManager.OctEngineController;
        engine.Initialize();
        engine.SetScanType(PatternType.HighDefinition);
        engine.Start();

        // The completion event may be raised on any thread; the blocking collection hands each
        // status to Main, which waits for it with TryTake and a timeout.
        var results = new BlockingCollection<ImageProcessingResult>();
        var processor = new ScanProcessor();
        // The handler is attached before the first Acquire, so the first completion cannot be
        // missed.
        processor.evImageProcessingCompleted += (s, e) => results.Add(e.Status);
        ImageProcessingResult result;
        engine.Acquire();
        // If no status arrives within 15000 ms, TryTake returns false and result keeps its default
        // value, which is then printed as if it were a status.
        results.TryTake(out result, 15000);
        Console.WriteLine("HD acquisition processed: {0} (Status {1})", result, processor.Status);
        var scan = new FrodoScanType("HD raster", new AcquisitionProtocol(PatternType.HighDefinition, 6, 6, 5, 0.25f, 0));
        // The model is built on the pixel data of OctScanData, while the volume below uses
        // HorizontalHighDefinitionScanData.
        var model = new AcquisitionModel(Eye.OD, scan, DateTime.Now, engine.AcquisitionData.OctData.OctScanData.PixelData);
        var info = new ScanReviewInfo(model, null, engine.AcquisitionData);
        Console.WriteLine("Review of {0}: correction vectors of {1} and {2} values", info.CurrentScanDef.Name, info.CorrectionVector.Length, info.CorrectionVector2.Length);

        ScanData hd = engine.AcquisitionData.OctData.HorizontalHighDefinitionScanData;
        var volume = new ScanVolumeAdapter(hd.FrameWidth, hd.FrameHeight, hd.NumberOfFrames, hd.PixelData);
        // Each B-scan is cut at the middle index by integer division: with a FrameHeight of 1024
        // the fast B-scan is taken at 512, and with a FrameWidth of 511 the slow one at 255.
        FrameData fast = volume.GetFastBScan(hd.FrameHeight / 2, null), slow = volume.GetSlowBScan(hd.FrameWidth / 2, null);
        Console.WriteLine("Volume {0} x {1} x {2}: fast B-scan {3} x {4}, slow B-scan {5} x {6}", volume.FrameWidth, volume.FrameHeight, volume.NumberOfFrames,
            fast.Width, fast.Height, slow.Width, slow.Height);

        engine.Acquire();
        // The cancel comes right after Acquire, so the status taken next belongs to the
        // acquisition that was just started.
        processor.CancelProcessing();
        results.TryTake(out result, 15000);
        Console.WriteLine("Canceled during processing: {0}", result);

        // Each frame holds l rows of w bytes, so voxel (f, y, x) sits at index (f * l + y) * w +
        // x; for example f = 1, y = 30, x = 5 gives (128 + 30) * 64 + 5 = 10117.
        const int w = 64, l = 128, frames = 16;
        var intensity = new byte[w * l * frames];
        var flow = new byte[w * l * frames];
        // The band begins at row 30 + x / 8 and ends at row 70: at x = 0 it covers rows 30 to 70,
        // and at x = 63 it covers rows 37 to 70. Inside the band intensity is 180 and flow
        // alternates between 120 on even columns and 40 on odd ones. Every byte outside the band
        // stays 0.
        for (int f = 0; f < frames; f++)
            for (int x = 0; x < w; x++)
                for (int y = 30 + x / 8; y <= 70; y++) { intensity[(f * l + y) * w + x] = 180; flow[(f * l + y) * w + x] = (byte)(x % 2 == 0 ? 120 : 40); }
        var angio = new AngioDataProcessing().ProcessAngioData(intensity, flow, w, l, frames, 3000, 3000, 2000, true);
        Console.WriteLine("Angio: segmented {0} (version {1}), ILM at row {2}..{3}, RPE at {4}; slab {5} x {6}, mean {7:F1}", angio.ProcessingSuccess, angio.AlgorithmVersion,
            angio.IlmLayer.Min(), angio.IlmLayer.Max(), angio.RpeLayer.Max(), angio.AngioSlabWidth, angio.AngioSlabHeight, angio.AngioSlab.Average(b => b));

        // The parent panel is the same 200 x 200 size as the bitmap that each overlay draws into.
        var parent = new Panel { Size = new Size(200, 200) };
        var definition = new ScanDefinition(scan);
        foreach (var overlay in new[] { OverlayPatterns.CreateCubeScanOverlay(definition, model, parent, new SizeF(12, 12)),
            OverlayPatterns.CreateRasterScanOverlay(definition, model, parent, new SizeF(12, 12)),
            OverlayPatterns.CreateRadialScanOverlay(definition, model, parent, new SizeF(12, 12)) })
            using (var bitmap = new Bitmap(200, 200))
            {
                // The Graphics object is disposed before the pixels are read, so all drawing is
                // finished by then.
                using (var g = Graphics.FromImage(bitmap)) overlay.Draw(g);
                // A new Bitmap starts fully transparent, so this counts only the pixels the
                // overlay drew with nonzero alpha. Index i maps to column i % 200 and row i / 200.
                int drawn = Enumerable.Range(0, 200 * 200).Count(i => bitmap.GetPixel(i % 200, i / 200).A != 0);
                Console.WriteLine("{0} drew {1} pixels", overlay.GetType().Name, drawn);
            }

        Console.WriteLine("Cancel with no processing running: waiting for the timeout...");
        processor.CancelProcessing();
        // The 25000 ms wait is longer than the processor's 20 s cancel timeout, so this take can
        // see the result of that timeout.
        results.TryTake(out result, 25000);
        Console.WriteLine("Result: {0}", result);
        processor.Close();
        OctManager.CloseSession();
    }
}
