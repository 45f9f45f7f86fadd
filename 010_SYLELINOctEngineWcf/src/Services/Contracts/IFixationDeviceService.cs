/*
 * Declares a WCF contract for the fixation device: backlight control, power on and off,
 * positioning, and reading power, location and lock state. Locations travel as WPF Points.
 */
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;
using System.Windows;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract]
    public interface IFixationDeviceService
    {
        [OperationContract]
        void BacklightOff();

        [OperationContract]
        void BacklightOn();

        /// <summary>
        /// Cut power to the fixation.
        /// </summary>
        [OperationContract]
        void Off(bool suppressChangeEvent);

        [OperationContract]
        void OnRemote();

        /// <summary>
        /// The parameter is named in percent; the returned Point carries no units of its own.
        /// </summary>
        [OperationContract]
        Point SetLocationRelativeToFeaturePosition(Point featurePositionPercent);

        /// <summary>
        /// Off takes a suppress flag but this takes a send flag, so passing true has opposite
        /// effects on change events in the two calls.
        /// </summary>
        [OperationContract]
        void SlewToLocation(double percentX, double percentY, bool sendChangeEvent);

        // properties

        [OperationContract]
        bool GetIsOn();

        /// <summary>
        /// Actual and setpoint locations are read separately, so they can differ while the device
        /// is moving.
        /// </summary>
        [OperationContract]
        Point GetLocationActual();

        [OperationContract]
        Point GetLocationSetpoint();

        [OperationContract]
        bool GetLockEnable();

        [OperationContract]
        void SubscribeEvent(int sessionId, FixationDeviceEventType eventType);

        [OperationContract]
        void UnsubscribeEvent(int sessionId, FixationDeviceEventType eventType);
    }
}
