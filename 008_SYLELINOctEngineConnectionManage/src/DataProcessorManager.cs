/*
 * Routes raw-data saving for remote acquisitions. When a binding is active and the data is an
 * AcquisitionDataClient, the save is done by that client using the config path captured at
 * construction. In every other case the base save runs.
 */
using SYLELIN.OctEngine.Core;

namespace SYLELIN.OctEngine.ConnectionManager
{
  public class DataProcessorManager : Core.DataProcessorManager
  {
    /// <summary>
    /// Copied by both constructors so SaveRawData can hand it to AcquisitionDataClient.SaveRawData.
    /// </summary>
    private string _pathOctEngineConfig = "";

    public DataProcessorManager(string pathOctEngineConfig) : base(pathOctEngineConfig)
    {
      _pathOctEngineConfig = pathOctEngineConfig;
    }

    public DataProcessorManager(string pathOctEngineConfig, string serviceAddress, bool show)
      : base(pathOctEngineConfig, serviceAddress, show)
    {
      _pathOctEngineConfig = pathOctEngineConfig;
    }

    public override string SaveRawData(AcquisitionData rawData)
    {
      // With no binding the base save runs, even for an AcquisitionDataClient. The remote path is
      // taken only when a binding code is set.
      if (OctManager.BindingCode == BindingCode.None)
      {
        return base.SaveRawData(rawData);
      }
      if (rawData is AcquisitionDataClient)
      {
        AcquisitionDataClient acquisitionDataClient = (AcquisitionDataClient) rawData;
        return acquisitionDataClient.SaveRawData(_pathOctEngineConfig);
      }
      return base.SaveRawData(rawData);
    }
  }
}
