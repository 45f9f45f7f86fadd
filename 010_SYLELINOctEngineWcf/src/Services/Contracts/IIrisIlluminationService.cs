/*
 * Declares a WCF contract for iris illumination that sets the intensity and reads its current
 * value, setpoint, enabled state and allowed minimum and maximum.
 */
using System.ServiceModel;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract]
    public interface IIrisIlluminationService
    {
        /// <summary>
        /// Intensity is passed as an int; the contract itself does not check it against the minimum
        /// or maximum.
        /// </summary>
        [OperationContract]
        void SetIntensity(int value);

        [OperationContract]
        int GetCurrentIntensity();

        [OperationContract]
        int GetIntensitySetpoint();

        [OperationContract]
        bool GetIsEnabled();

        [OperationContract]
        int GetMaximumIntensity();

        [OperationContract]
        int GetMinimumIntensity();
    }
}
