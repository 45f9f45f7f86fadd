/*
 * Writes a synthetic cube to the path the test adapter reads, relative to the working directory,
 * then has the adapter create its eyes and checks the pachymetry map built from that cube. Each
 * B-scan has a band of value 200 starting at row 100. The band is 128 rows tall in the left half
 * of the columns and 192 rows tall in the right half, so each half has a known thickness.
 */
using System;
using System.IO;
using Xunit;

namespace SYLELIN.SDOCT.Plugins.PachymetryAnalysis.Tests
{
    public class PachymetryAdapterTests
    {
        [Fact]
        public void AdapterCreatesBothEyesAndComputesThePachymetryMapFromTheCube()
        {
            // The adapter reads its fixed test cube: 24 B-scans of 1024 A-scans x 512 rows over 2 mm depth.
            string path = Path.Combine("..", "AnteriorAlgorithmTest", "InputData", "Pachymetry", "8mm x 2mm depth_left eye_HB", "Sample_B", "CustomData_Cube.bin");
            const int w = 1024, h = 512, n = 24;
            // 1024 × 512 × 24 = 12,582,912 bytes, indexed by frame, then row, then column.
            var cube = new byte[w * h * n];
            for (int f = 0; f < n; f++)
                for (int x = 0; x < w; x++)
                    for (int y = 100; y < 100 + (x < w / 2 ? 128 : 192); y++) cube[(f * h + y) * w + x] = 200;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, cube);

            // The true argument lets Activator use a non-public constructor.
            using (var adapter = (PachymetryAnalysisDataAdapter)Activator.CreateInstance(typeof(TestPachymetryAnalysisDataAdapter), true))
            {
                adapter.CreateEyes();
                // Both eyes are the same object here, so the OD and OS maps below come out equal.
                Assert.Same(adapter.OD, adapter.OS);
                Assert.Equal(n, adapter.OD.BScans.Length);
                float[] map = PachymetryAnalysisDataAdapterEye.ODPachymetryMapData;
                int radii = adapter.OD.Radiuses.Length;
                // The map has two halves of n × radii values: index 1 falls in the first half and
                // n × radii + 1 in the second.
                Assert.Equal(2 * n * radii, map.Length);
                // Radius 1 mm: 192 rows (750 µm) right of the apex, 128 rows (500 µm) left of it.
                Assert.Equal(750f, map[1], 1);
                Assert.Equal(500f, map[n * radii + 1], 1);
                Assert.Equal(map, PachymetryAnalysisDataAdapterEye.OSPachymetryMapData);
            }
        }
    }
}
