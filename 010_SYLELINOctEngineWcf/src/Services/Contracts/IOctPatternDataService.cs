/*
 * Declares a WCF contract for reading and writing the data tied to one acquired OCT pattern:
 * display brightness, contrast and gamma, correction vectors, scan pattern settings, signal
 * strength, fovea results and location, and enhanced raster readiness. Every operation takes an
 * int acquisition instance id that picks the record. Most values come as Get/Set pairs, while
 * pattern type is read-only here.
 */
using System;
using System.ServiceModel;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IOctPatternDataService
    {
        /// <summary>
        /// Brightness and contrast are stored per record, each in separate mono and color-mode
        /// values.
        /// </summary>
        [OperationContract]
        double GetBrightnessColorMode(int acquisitionDataInstanceId);

        [OperationContract]
        void SetBrightnessColorMode(int acquisitionDataInstanceId, double brightnessColorMode);

        [OperationContract]
        double GetBrightnessMono(int acquisitionDataInstanceId);

        [OperationContract]
        void SetBrightnessMono(int acquisitionDataInstanceId, double brightnessMono);

        [OperationContract]
        double GetContrastColorMode(int acquisitionDataInstanceId);

        [OperationContract]
        void SetContrastColorMode(int acquisitionDataInstanceId, double contrastColorMode);

        [OperationContract]
        double GetContrastMono(int acquisitionDataInstanceId);

        [OperationContract]
        void SetContrastMono(int acquisitionDataInstanceId, double contrastMono);

        /// <summary>
        /// Correction vectors travel as whole int arrays, so a setter replaces the whole vector and
        /// a getter returns a full copy.
        /// </summary>
        [OperationContract]
        int[] GetCorrectionVector(int acquisitionDataInstanceId);

        [OperationContract]
        void SetCorrectionVector(int acquisitionDataInstanceId, int[] correctionVector);

        /// <summary>
        /// The second correction vector has its own Get/Set pair and is passed with the same
        /// parameter name as the first.
        /// </summary>
        [OperationContract]
        int[] GetCorrectionVector2(int acquisitionDataInstanceId);

        [OperationContract]
        void SetCorrectionVector2(int acquisitionDataInstanceId, int[] correctionVector);

        [OperationContract]
        double GetGamma(int acquisitionDataInstanceId);

        [OperationContract]
        void SetGamma(int acquisitionDataInstanceId, double gamma);

        /// <summary>
        /// Pattern type has only a getter here.
        /// </summary>
        [OperationContract]
        PatternType GetPatternType(int acquisitionDataInstanceId);

        [OperationContract]
        ScanPatternSettingsData GetScanPatternSettings(int acquisitionDataInstanceId);

        [OperationContract]
        void SetScanPatternSettings(int acquisitionDataInstanceId, ScanPatternSettingsData scanPatternSettingsData);

        [OperationContract]
        double GetSignalStrength(int acquisitionDataInstanceId);

        [OperationContract]
        void SetSignalStrength(int acquisitionDataInstanceId, double signalStrength);

        /// <summary>
        /// Fovea-find results and enhanced raster readiness are both read and written as a
        /// ProcessingCompleteStatus value.
        /// </summary>
        [OperationContract]
        ProcessingCompleteStatus GetFoveaFindResults(int acquisitionDataInstanceId);

        [OperationContract]
        void SetFoveaFindResults(int acquisitionDataInstanceId, ProcessingCompleteStatus value);

        [OperationContract]
        ProcessingCompleteStatus GetEnhancedRasterScanDataReady(int acquisitionDataInstanceId);

        [OperationContract]
        void SetEnhancedRasterScanDataReady(int acquisitionDataInstanceId, ProcessingCompleteStatus value);

        /// <summary>
        /// The fovea location travels as a pair of floats in a Tuple. Tuple is immutable, so
        /// changing the location means sending a new pair through the setter.
        /// </summary>
        [OperationContract]
        Tuple<float, float> GetFoveaLocation(int acquisitionDataInstanceId);

        [OperationContract]
        void SetFoveaLocation(int acquisitionDataInstanceId, Tuple<float, float> location);
    }
}
