/*
 * Names the scan kinds an acquisition can be, with implicit values counting up from zero in
 * declaration order.
 */
namespace SYLELIN.SDOCT.Acquisition.InfoModel
{
    public enum ScanID
    {
        /// <summary>
        /// None is zero, so it is the default of any unassigned ScanID; inserting or reordering
        /// members shifts later values.
        /// </summary>
        None,
        Undefined,
        MacularCombo200x200,
        MacularCombo512x128,
        Raster5Line,
        RasterHighDef,
        OpticDiscCube200x200,
        AnteriorSegmentCombo,
        AnteriorSegmentRaster,
        AnteriorChamber,
        HDAngle,
        HDCornea,
        Pachymetry,
        HDSpotlightSingle,
        HDSpotlightRaster,
        HDSpotlightMesh,
        HDSpotlightRadial,
        WideAngleToAngle,
        WideFieldEnface,
        ZoomEnface,
        Angio6mm350x350,
        Angio3mm245x245,
        Angio8mm350x350,
    }
}
