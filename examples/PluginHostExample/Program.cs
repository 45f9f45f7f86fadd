// Does the host applications' part for 018 (acquisition contexts), 019 (pachymetry test adapter),
// 024 (OCT image view) and 014 (camera DLL access). Run it with a display (xvfb-run) for the 024 view.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SYLELIN.SDOCT.Acquisition.InfoModel;
using SYLELIN.SDOCT.Calibration.SpectrometerGUI;
using SYLELIN.SDOCT.Common.InfoModel;
using SYLELIN.SDOCT.GraphicsEX;
using SYLELIN.SDOCT.Plugins.DataAcquisition;
using SYLELIN.SDOCT.Plugins.PachymetryAnalysis;

static class Program
{
    /// <summary>
    /// Implements the acquisition UI callbacks by printing them, so every enable and disable a
    /// context requests shows in the output.
    /// </summary>
    class HostUI : IAcquisitionUI
    {
        public void EnableScanSelection(bool enable) { Console.WriteLine("   host: scan selection " + (enable ? "enabled" : "disabled")); }
        public void EnableNavigationBar(bool enable) { Console.WriteLine("   host: navigation bar " + (enable ? "enabled" : "disabled")); }
    }

    static void Main()
    {
        Console.WriteLine("018 normal acquisition:");
        var operation = new ManualControlOperation();
        // Subscribed before the context is built, so any message the operation raises is printed.
        operation.UserMessageChanged += (s, m) => Console.WriteLine("   host shows: " + m);
        AcquireContext context = new NormalAcquisitionContext(new HostUI(), operation, new IrisImageFrame(), EyeSite.OD);
        // The normal context runs in order: set up the UI, show a message, cancel, restore the UI,
        // then complete and dispose.
        context.SetupUI();
        context.SetUserMessage("Hold still");
        context.Cancel();
        Console.WriteLine("   canceled: " + context.Canceled);
        context.RestoreUI();
        context.CompleteAndDispose();
        Console.WriteLine("018 tracking acquisition:");
        context = new TrackingAcquisitionContext(new HostUI(), new AcquisitionDisplayState(), new IrisImageFrame(), EyeSite.OS);
        context.SetupUI();
        context.RestoreUI();

        Console.WriteLine("019 pachymetry:");
        // Backslashes are replaced by the platform separator so the relative path also works where
        // '/' is used.
        string data = @"..\AnteriorAlgorithmTest\InputData\Pachymetry\8mm x 2mm depth_left eye_HB\Sample_B\CustomData_Cube.bin".Replace('\\', Path.DirectorySeparatorChar);
        WriteCorneaCube(data);
        // Passing true to CreateInstance allows a non-public constructor. The using block disposes
        // the adapter.
        using (var adapter = (PachymetryAnalysisDataAdapter)Activator.CreateInstance(typeof(TestPachymetryAnalysisDataAdapter), true))
        {
            adapter.CreateEyes();
            // Only the first Radiuses.Length values of the OD map are printed, one per radius,
            // rounded to whole numbers.
            float[] map = PachymetryAnalysisDataAdapterEye.ODPachymetryMapData;
            Console.WriteLine("   {0} B-scans; thickness at radius {1} mm on the first meridian: {2} µm",
                adapter.OD.BScans.Length, string.Join(", ", adapter.OD.Radiuses), string.Join(", ", map.Take(adapter.OD.Radiuses.Length).Select(t => t.ToString("F0"))));
        }

        Console.WriteLine("024 image view:");
        var view = new ImageView_OCT();
        // The view's own CatchCMChangedEvent is attached to its ColorModeChanged event.
        view.ColorModeChanged += view.CatchCMChangedEvent;
        var menu = new ContextMenuStrip();
        view.AddToContextMenu(menu);
        // Sets brightness 200 and contrast 30 before the menu items are tried.
        view.GraphicsImage.CatchBCChangeEvent(view, 200, 30);
        // Each menu item is clicked in order, and the view state is printed after each click.
        foreach (ToolStripItem item in menu.Items)
        {
            item.PerformClick();
            Console.WriteLine("   {0}: brightness {1}, contrast {2}, indicator {3}", item.Text, view.GraphicsImage.Brightness, view.GraphicsImage.Contrast, view.ActivePlaneIndicator.RectangleColor.Name);
        }

        Console.WriteLine("014 camera DLL:");
        // The one 256-character builder is reused as the output buffer for status and command
        // calls, and its capacity is passed as the length.
        var status = new StringBuilder(256);
        Console.WriteLine("   initDalsa(3) = {0}, initAtmel(4) = {1}", CameraDll.initDalsa(3), CameraDll.initAtmel(4));
        CameraDll.getStatusDalsa(status, status.Capacity);
        Console.WriteLine("   status: " + status);
        var command = new StringBuilder("set 60");
        Console.WriteLine("   sendCommandDalsa(set 60) = {0}", CameraDll.sendCommandDalsa(status, status.Capacity, command, command.Length));
        CameraDll.getStatusDalsa(status, status.Capacity);
        Console.WriteLine("   status: " + status);
        Console.WriteLine("   closeDalsa = {0}, closeAtmel = {1}", CameraDll.closeDalsa(), CameraDll.closeAtmel());
    }

    /// <summary>A synthetic radial cornea scan: 24 B-scans of 1024 A-scans x 512 rows over 8 x 2 mm, 540 µm thick at the apex.</summary>
    static void WriteCorneaCube(string path)
    {
        // Values are 8-bit, one byte per pixel, with frames stored one after another: 1024 * 512 *
        // 24 = 12582912 bytes.
        const int w = 1024, h = 512, n = 24;
        var cube = new byte[w * h * n];
        for (int f = 0; f < n; f++)
            for (int x = 0; x < w; x++)
            {
                // 128 columns per mm over 1024 columns gives 8 mm. x = 0 gives -4.0 mm, x = 512
                // gives 0, and x = 1023 gives about 3.99.
                double mm = (x - w / 2) / 128.0;
                // At the apex (mm = 0), top is 100 and rows is 138. At x = 0 (mm = -4), top is 164
                // and rows is 234, so the band ends at row 398, inside 512.
                int top = 100 + (int)(4 * mm * mm), rows = 138 + (int)(6 * mm * mm);
                // Band pixels are 200 and everything else stays 0. The index is row-major inside
                // frame f.
                for (int y = top; y < top + rows; y++) cube[(f * h + y) * w + x] = 200;
            }
        // CreateDirectory builds all missing parent folders and does nothing if they already
        // exist.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, cube);
    }
}
