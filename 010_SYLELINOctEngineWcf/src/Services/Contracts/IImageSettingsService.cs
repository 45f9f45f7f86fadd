/*
 * Declares a WCF contract for reading and writing image display settings: brightness and contrast
 * in mono and color modes, gamma, and the image size. Every operation takes an
 * ImageSettingsInstanceId that picks which settings object is meant. Event subscriptions also
 * carry that id, so a subscription applies to one settings object, not to all of them.
 */
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IImageSettingsService
    {
        [OperationContract]
        bool IsNull(ImageSettingsInstanceId instanceId);

        /// <summary>
        /// Brightness and contrast each come as separate mono and color-mode values, so setting one
        /// mode leaves the other's value untouched through this contract.
        /// </summary>
        [OperationContract]
        double GetBrightnessMono(ImageSettingsInstanceId instanceId);

        [OperationContract]
        void SetBrightnessMono(ImageSettingsInstanceId instanceId, double newValue);

        [OperationContract]
        double GetContrastMono(ImageSettingsInstanceId instanceId);

        [OperationContract]
        void SetContrastMono(ImageSettingsInstanceId instanceId, double newValue);

        [OperationContract]
        double GetContrastColorMode(ImageSettingsInstanceId instanceId);

        [OperationContract]
        void SetContrastColorMode(ImageSettingsInstanceId instanceId, double newValue);

        [OperationContract]
        double GetBrightnessColorMode(ImageSettingsInstanceId instanceId);

        [OperationContract]
        void SetBrightnessColorMode(ImageSettingsInstanceId instanceId, double newValue);

        [OperationContract]
        double GetGamma(ImageSettingsInstanceId instanceId);

        [OperationContract]
        void SetGamma(ImageSettingsInstanceId instanceId, double newValue);

        /// <summary>
        /// Height, width and depth have getters and setters in millimetres.
        /// </summary>
        [OperationContract]
        double GetHeightMM(ImageSettingsInstanceId instanceId);

        [OperationContract]
        void SetHeightMM(ImageSettingsInstanceId instanceId, double newValue);

        [OperationContract]
        double GetWidthMM(ImageSettingsInstanceId instanceId);

        [OperationContract]
        void SetWidthMM(ImageSettingsInstanceId instanceId, double newValue);

        [OperationContract]
        double GetDepthMM(ImageSettingsInstanceId instanceId);

        [OperationContract]
        void SetDepthMM(ImageSettingsInstanceId instanceId, double newValue);

        /// <summary>
        /// The micron sizes are int and have no setters here, so a size is changed only through the
        /// millimetre setters.
        /// </summary>
        [OperationContract]
        int GetHeightMicrons(ImageSettingsInstanceId instanceId);

        [OperationContract]
        int GetWidthMicrons(ImageSettingsInstanceId instanceId);

        [OperationContract]
        int GetDepthMicrons(ImageSettingsInstanceId instanceId);

        /// <summary>
        /// Unsubscribe takes the same three arguments, including the instance id, as this call.
        /// </summary>
        [OperationContract]
        void SubscribeEvent(int sessionId, ImageSettingsInstanceId instanceId, ImageSettingsEventType eventType);

        [OperationContract]
        void UnsubscribeEvent(int sessionId, ImageSettingsInstanceId instanceId, ImageSettingsEventType eventType);
    }
}
