/*
 * Presents cube scan data held by the service as a local CubeScanData object. The session
 * constructor creates a ScanDataClient bound to one scan-data slot of the given acquisition data
 * instance. Each overridden member then forwards straight to that client instead of the base
 * storage. The constructor taking an OctScanData creates no ScanDataClient. In that case only
 * GetHashCode guards against the missing client.
 */
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.OctSystem;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
  public class CubeScanDataClient : CubeScanData
  {
    /// <summary>
    /// Assigned only by the session constructor; null when the OctScanData constructor is used.
    /// </summary>
    private ScanDataClient _scanDataClient;

    /// <summary>
    /// The cast selects the base constructor that takes an OctScanData and passes null, since the
    /// frames are reached through the ScanDataClient instead.
    /// </summary>
    public CubeScanDataClient(ClientSession clientSession, int acquisitionDataInstanceId)
      : base((OctScanData)null)
    {
      this._scanDataClient = new ScanDataClient(clientSession, acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataOctDataCubeScanData);
    }

    /// <summary>
    /// Leaves _scanDataClient null, so the forwarding members are usable only on objects made by
    /// the session constructor.
    /// </summary>
    public CubeScanDataClient(OctScanData octScanData)
      : base(octScanData)
    {
    }

    public override string AlgorithmVersion
    {
      get
      {
        return this._scanDataClient.AlgorithmVersion;
      }
      set
      {
        this._scanDataClient.AlgorithmVersion = value;
      }
    }

    /// <summary>
    /// These append overloads forward their byte ranges unchanged, with no bounds checks on
    /// startIndex, length or numBytes in this class.
    /// </summary>
    public override void AppendFrameData(FrameData data)
    {
      this._scanDataClient.AppendFrameData(data);
    }

    public override void AppendFrameData(byte[] pixelData, int numBytes)
    {
      this._scanDataClient.AppendFrameData(pixelData, numBytes);
    }

    public override void AppendFrameData(byte[] pixelData, int startIndex, int length)
    {
      this._scanDataClient.AppendFrameData(pixelData, startIndex, length);
    }

    public override void AppendMultiFrameData(byte[] pixelData, int startIndex, int length)
    {
      this._scanDataClient.AppendMultiFrameData(pixelData, startIndex, length);
    }

    public override int FrameHeight
    {
      get
      {
        return this._scanDataClient.FrameHeight;
      }
      set
      {
        this._scanDataClient.FrameHeight = value;
      }
    }

    public override int FrameWidth
    {
      get
      {
        return this._scanDataClient.FrameWidth;
      }
      set
      {
        this._scanDataClient.FrameWidth = value;
      }
    }

    public override int FramesPerGroup
    {
      get
      {
        return this._scanDataClient.FramesPerGroup;
      }
      set
      {
        this._scanDataClient.FramesPerGroup = value;
      }
    }

    /// <summary>
    /// The caller's bScan buffer goes through as given; nothing is allocated or checked here.
    /// </summary>
    public override FrameData GetFastBScan(int horizontalSlice, byte[] bScan)
    {
      return this._scanDataClient.GetFastBScan(horizontalSlice, bScan);
    }

    public override FrameData GetFrameData(int frame)
    {
      return this._scanDataClient.GetFrameData(frame);
    }

    public override FrameData GetFrameDataSubSampled(int frame, int newWidth, int newHeight)
    {
      return this._scanDataClient.GetFrameDataSubSampled(frame, newWidth, newHeight);
    }

    public override int NumberOfFrames
    {
      get
      {
        return this._scanDataClient.NumberOfFrames;
      }
      set
      {
        this._scanDataClient.NumberOfFrames = value;
      }
    }

    /// <summary>
    /// Hashes like the wrapped client when present, otherwise like the base object.
    /// </summary>
    public override int GetHashCode()
    {
      return this._scanDataClient != null ? this._scanDataClient.GetHashCode() : base.GetHashCode();
    }

    public override FrameData GetSlowBScan(int verticalSlice, byte[] bScan)
    {
      return this._scanDataClient.GetSlowBScan(verticalSlice, bScan);
    }

    public override byte[] PixelData
    {
      get
      {
        return this._scanDataClient.PixelData;
      }
      set
      {
        this._scanDataClient.PixelData = value;
      }
    }

    /// <summary>
    /// The scan dimensions have getters only and are always read from the wrapped client.
    /// </summary>
    public override int ScanDepth
    {
      get
      {
        return this._scanDataClient.ScanDepth;
      }
    }

    public override int ScanHeight
    {
      get
      {
        return this._scanDataClient.ScanHeight;
      }
    }

    public override int ScanWidth
    {
      get
      {
        return this._scanDataClient.ScanWidth;
      }
    }

    public override void SetFrames(byte[] frames, int numberOfFrames)
    {
      this._scanDataClient.SetFrames(frames, numberOfFrames);
    }

    public override void SetImageLength(int imageLength)
    {
      this._scanDataClient.SetImageLength(imageLength);
    }

    public override void SetMemberVariables(ScanData source)
    {
      this._scanDataClient.SetMemberVariables(source);
    }

    public override void UpdateFrom(IScanSettings scanSettings, IScanPatternProperties scanPatternProperties, IOCTFrameCollection item)
    {
      this._scanDataClient.UpdateFrom(scanSettings, scanPatternProperties, item);
    }

    /// <summary>
    /// Forwarding the optional arguments explicitly means omitted ones arrive at the ScanDataClient
    /// as null order and no flip.
    /// </summary>
    public override void UpdateFrom(int frameCollectionNo, IScanSettings scanSettings, IScanPatternProperties scanPatternProperties, IOCTFrameCollection item, int[] spatialGroupOrder = null, bool flipData = false)
    {
      this._scanDataClient.UpdateFrom(frameCollectionNo, scanSettings, scanPatternProperties, item, spatialGroupOrder, flipData);
    }

    /// <summary>
    /// Not an override, so it is reachable only through a CubeScanDataClient reference.
    /// </summary>
    public void ResetObjectState()
    {
      this._scanDataClient.ResetObjectState();
    }
  }
}
