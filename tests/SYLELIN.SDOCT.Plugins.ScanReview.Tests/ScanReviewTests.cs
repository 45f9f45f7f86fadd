/*
 * Two groups of tests. ScanProcessorTests builds an OCT engine per test from a copy of
 * OctEngine.xml in a temporary folder, starts it on the HighDefinition pattern, and queues every
 * status the processor reports, which Next takes with a timeout. Dispose closes the processor,
 * disposes the engine and deletes the folder. ScanReviewPartsTests run angio segmentation, overlay
 * drawing and volume slicing on small synthetic data with known values.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using ScanDefinition = SYLELIN.SDOCT.Acquisition.SDOCTAcquisition.ScanDefinition;
using SYLELIN.SDOCT.Acquisition.SDOCTAcquisition;
using SYLELIN.SDOCT.CDMLight;
using SYLELIN.SDOCT.Plugins.ScanReview.Internal;
using SYLELIN.SDOCT.ProtocolManagement;
using Xunit;
using EngineManager = SYLELIN.OctEngine.Core.OctManager;

namespace SYLELIN.SDOCT.Plugins.ScanReview.Tests
{
    public class ScanProcessorTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own folder and engine.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "scanreview-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The completion event may be raised on another thread; the blocking collection lets the
        /// test thread wait for it.
        /// </summary>
        readonly BlockingCollection<ImageProcessingResult> _results = new BlockingCollection<ImageProcessingResult>();
        readonly IAcquisitionController _engine;
        readonly ScanProcessor _processor;

        public ScanProcessorTests()
        {
            Directory.CreateDirectory(_folder);
            // The engine is created on its own copy of the config, kept in the test's folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OctEngine.xml"), Path.Combine(_folder, "OctEngine.xml"));
            EngineManager.Create(OctControllerType.ZOptics, Path.Combine(_folder, "OctEngine.xml"));
            _engine = EngineManager.OctEngineController;
            // The order is Initialize, SetScanType, then Start; the tests call Acquire only after
            // Start.
            _engine.Initialize();
            _engine.SetScanType(PatternType.HighDefinition);
            _engine.Start();
            _processor = new ScanProcessor();
            _processor.evImageProcessingCompleted += (s, e) => _results.Add(e.Status);
        }

        ImageProcessingResult Next(int seconds)
        {
            ImageProcessingResult result;
            // The timeout is given in milliseconds; the test fails with this message if no status
            // arrives in time.
            Assert.True(_results.TryTake(out result, seconds * 1000), "no evImageProcessingCompleted");
            return result;
        }

        [Fact]
        public void ProcessingCompleteFromTheEngineIsRaisedAndCancelCancels()
        {
            _engine.Acquire();
            Assert.Equal(ImageProcessingResult.Success, Next(15));
            // After the event, the processor's Status holds the same result.
            Assert.Equal(ImageProcessingResult.Success, _processor.Status);
            _engine.Acquire();
            // A cancel issued right after the second acquisition is reported as Canceled.
            _processor.CancelProcessing();
            Assert.Equal(ImageProcessingResult.Canceled, Next(15));
        }

        [Fact]
        public void CancelTimesOutWhenTheEngineDoesNotAnswer()
        {
            // With no acquisition running, the engine never answers the cancel, and CancelTimedOut
            // arrives within 25 s.
            _processor.CancelProcessing();
            Assert.Equal(ImageProcessingResult.CancelTimedOut, Next(25));
        }

        public void Dispose()
        {
            _processor.Close();
            _engine.Dispose();
            // An IOException while deleting, for example from files still open, is ignored so that
            // cleanup does not fail the test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }

    public class ScanReviewPartsTests
    {
        /// <summary>
        /// 8 columns, 64 rows of depth and 4 frames.
        /// </summary>
        const int W = 8, L = 64, F = 4;

        /// <summary>
        /// Fills index (f × L + y) × W + x from value(f, x, y), in the same frame-then-row layout
        /// that ProcessAngioData receives.
        /// </summary>
        static byte[] Cube(Func<int, int, int, int> value)
        {
            var cube = new byte[W * L * F];
            for (int f = 0; f < F; f++) for (int y = 0; y < L; y++) for (int x = 0; x < W; x++) cube[(f * L + y) * W + x] = (byte)value(f, x, y);
            return cube;
        }

        [Fact]
        public void ProcessAngioDataSegmentsTheLayersAndBuildsTheSlabBetweenIlmAndRpe()
        {
            // In frame f the bright band runs from row 20 + f to row 40 inclusive, and flow is 90
            // only inside it.
            byte[] intensity = Cube((f, x, y) => y >= 20 + f && y <= 40 ? 200 : 10);
            byte[] flow = Cube((f, x, y) => y >= 20 + f && y <= 40 ? 90 : 0);
            var result = new AngioDataProcessing().ProcessAngioData(intensity, flow, W, L, F, 6000, 6000, 2000, true);
            Assert.True(result.ProcessingSuccess);
            Assert.Equal(1u, result.AlgorithmVersion);
            // Layers are kept with the frames in reverse order: the last frame's ILM (row 23) comes first.
            Assert.Equal(23, result.IlmLayer[0]);
            // Frame 0's ILM, at row 20, sits in the last block of W values.
            Assert.Equal(20, result.IlmLayer[(F - 1) * W]);
            Assert.Equal(40, result.RpeLayer[0]);
            // One slab value per column per frame: 8 × 4 = 32.
            Assert.Equal(W * F, result.AngioSlab.Length);
            // The slab runs from ILM to RPE, where flow is always 90.
            Assert.All(result.AngioSlab, p => Assert.Equal(90, p));

            // Nothing to segment: the slab covers the whole depth.
            var failed = new AngioDataProcessing().ProcessAngioData(new byte[W * L * F], flow, W, L, F, 6000, 6000, 2000, false);
            Assert.False(failed.ProcessingSuccess);
            // Frame 0 has 21 flow rows of 90, and the result is their sum divided by all 64 rows:
            // 1890 / 64 = 29 in integer arithmetic.
            Assert.Equal(90 * 21 / L, failed.AngioSlab[0]);
            // The slab is W wide and F high.
            Assert.Equal(new[] { W, F }, new[] { failed.AngioSlabWidth, failed.AngioSlabHeight });
        }

        [Fact]
        public void OverlayPatternsDrawTheCubeRasterAndRadialPatterns()
        {
            var parent = new Panel { Size = new Size(200, 200) };
            var extent = new SizeF(12, 12);
            // Builds a 6 × 6 mm protocol with the given line count and 0.25 mm spacing, creates
            // the overlay under test for it, and draws that overlay into a 200 × 200 bitmap with a
            // 12 mm view extent.
            Bitmap Draw(Func<IScanDefinition, AcquisitionModel, Control, SizeF, SYLELIN.SYLELINGraphics.GraphicsLib.GraphicElement> create, int lines)
            {
                var scan = new FrodoScanType("scan", new AcquisitionProtocol(PatternType.Cube, 6, 6, lines, 0.25f, 0));
                var model = new AcquisitionModel(Eye.OD, scan, DateTime.Now, null);
                var bitmap = new Bitmap(200, 200);
                using (var g = Graphics.FromImage(bitmap)) create(new ScanDefinition(model.Frodoscan), model, parent, extent).Draw(g);
                return bitmap;
            }
            // The bitmap starts fully transparent, so any pixel with non-zero alpha has been
            // drawn.
            bool Drawn(Bitmap b, int x, int y) => b.GetPixel(x, y).A != 0;

            // A 6 mm cube in a 12 mm view: a square from pixel 50 to 150.
            Bitmap cube = Draw(OverlayPatterns.CreateCubeScanOverlay, 1);
            // Points on the left and bottom edges are drawn, but the centre is not: only the
            // outline is drawn.
            Assert.True(Drawn(cube, 50, 100) && Drawn(cube, 100, 150));
            Assert.False(Drawn(cube, 100, 100));
            // Five parallel 6 mm lines 0.25 mm apart: the middle one through the centre, none beyond 3 mm.
            Bitmap raster = Draw(OverlayPatterns.CreateRasterScanOverlay, 5);
            // At 200 / 12 ≈ 16.7 px per mm, pixel 60 is 2.4 mm left of the centre, within the
            // middle line's 3 mm half-length.
            Assert.True(Drawn(raster, 100, 100) && Drawn(raster, 60, 100));
            // Row 80 is 1.2 mm above the centre, beyond the outer lines at ±0.5 mm, and column 30
            // is 4.2 mm out, past the lines' ends.
            Assert.False(Drawn(raster, 100, 80) || Drawn(raster, 30, 100));
            // Six lines through the centre, 30 degrees apart: the vertical one too.
            Bitmap radial = Draw(OverlayPatterns.CreateRadialScanOverlay, 6);
            // (100, 60) lies on the vertical line and (60, 100) on the horizontal one.
            Assert.True(Drawn(radial, 100, 60) && Drawn(radial, 60, 100));
        }

        [Fact]
        public void ScanVolumeAdapterSlicesFramesAndBScans()
        {
            // 3 frames of 4 x 2 pixels, pixel value = frame * 10 + row * 4 + column.
            var data = Enumerable.Range(0, 3).SelectMany(f => Enumerable.Range(0, 8).Select(i => (byte)(f * 10 + i))).ToArray();
            // 4 columns, 2 rows, 3 frames.
            var volume = new ScanVolumeAdapter(4, 2, 3, data);
            // Frame 1's second row holds 14 to 17.
            Assert.Equal(new byte[] { 14, 15, 16, 17 }, volume.GetFrameData(1).PixelData.Skip(4));
            // Row 1 taken from every frame: 4 wide and one row per frame, in a buffer allocated by
            // the call because none was passed.
            FrameData fast = volume.GetFastBScan(1, null);
            Assert.Equal(new[] { 4, 3 }, new[] { fast.Width, fast.Height });
            Assert.Equal(new byte[] { 4, 5, 6, 7, 14, 15, 16, 17, 24, 25, 26, 27 }, fast.PixelData);
            var buffer = new byte[6];
            // The given buffer is filled and returned as PixelData: column 2 of row 0 from each
            // frame (2, 12, 22), then column 2 of row 1 (6, 16, 26).
            FrameData slow = volume.GetSlowBScan(2, buffer);
            Assert.Same(buffer, slow.PixelData);
            Assert.Equal(new byte[] { 2, 12, 22, 6, 16, 26 }, slow.PixelData);
            // From frame 2 this yields 20 and 22: columns 0 and 2 of its first row.
            Assert.Equal(new byte[] { 20, 22 }, volume.GetFrameDataSubSampled(2, 2, 1).PixelData);
            // Frames are numbered 0 to 2, so index 3 throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => volume.GetFrameData(3));
        }
    }
}
