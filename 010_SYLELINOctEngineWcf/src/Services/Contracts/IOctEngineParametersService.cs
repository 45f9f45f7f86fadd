/*
 * Declares a read-only WCF contract that returns engine parameters: scan pattern settings for
 * anterior and posterior scans, the fixation position, and image settings for fundus, LoReFo and
 * OCT images. It also returns the color-to-mono level offsets and the default brightness and
 * contrast. It has no setters, and each data object is serialized into the reply, so changing a
 * returned copy on the client does not change the service.
 */
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IOctEngineParametersService
    {
        [OperationContract]
        ScanPatternSettingsData GetAnteriorScanPatternSettings();

        [OperationContract]
        System.Windows.Point GetFixationPosition();

        [OperationContract]
        ImageSettingsData GetFundusImageSettings();

        [OperationContract]
        ImageSettingsData GetLoReFoImageSettings();

        [OperationContract]
        ImageSettingsData GetOctImageSettings();

        [OperationContract]
        ScanPatternSettingsData GetPosteriorScanPatternSettings();

        [OperationContract]
        int GetColorToMonoBlackLevelOffset();

        [OperationContract]
        int GetColorToMonoWhiteLevelOffset();
        
        [OperationContract]
        double GetDefaultBrightness();
        
        [OperationContract]
        double GetDefaultContrast();
    }
}
