/*
 * Flattens a FirmwareCalibration, which groups its values in motor, fixation and SLD sub-objects,
 * into twelve flat nullable members for transport. ToFirmwareCalibration rebuilds the grouped form
 * from them. Only these twelve values make the trip; no other member of the calibration is
 * carried.
 */
using System.Runtime.Serialization;
using SYLELIN.SDOCT.FirmwareBridge;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class FirmwareCalibrationData
    {

        /// <summary>
        /// Every sub-object read here must exist, since each line dereferences one, for example
        /// ChinXMotor before its LogicalHomeOffset.
        /// </summary>
        public FirmwareCalibrationData(FirmwareCalibration firmwareCalibration)
        {
            ChinXMotorLogicalHomeOffset = firmwareCalibration.ChinXMotor.LogicalHomeOffset;
            ChinYMotorLogicalHomeOffset = firmwareCalibration.ChinYMotor.LogicalHomeOffset;
            ChinZMotorLogicalHomeOffset = firmwareCalibration.ChinZMotor.LogicalHomeOffset;
            // A few names differ between the two shapes: CRMotor pairs with
            // CornealLensMotorLogicalHomeOffset, LsloSld with LsLoSldInfoCurrent, and
            // PMotor.InitialOperatingPosition with PMotorInitialOperationPosition. Keep these
            // pairings when renaming.
            CornealLensMotorLogicalHomeOffset = firmwareCalibration.CRMotor.LogicalHomeOffset;
            FixationOffsetX = firmwareCalibration.Fixation.OffsetX;
            FixationOffsetY = firmwareCalibration.Fixation.OffsetY;
            LsLoSldInfoCurrent = firmwareCalibration.LsloSld.Current;
            OctSldInfoCurrent = firmwareCalibration.OctSld.Current;
            OcularLensMotorLogicalHomeOffset = firmwareCalibration.OcularLensMotor.LogicalHomeOffset;
            PMotorInitialOperationPosition = firmwareCalibration.PMotor.InitialOperatingPosition;
            PMotorLogicalHomeOffset = firmwareCalibration.PMotor.LogicalHomeOffset;
            RefArmMotorLogicalHomeOffset = firmwareCalibration.RefArmMotor.LogicalHomeOffset;
        }

        #region Data Information
        /// <summary>
        /// All members are nullable, so a calibration value that is null stays null through the
        /// round trip rather than turning into 0.
        /// </summary>
        [DataMember]
        public int? ChinXMotorLogicalHomeOffset { get; set; }

        [DataMember]
        public int? ChinYMotorLogicalHomeOffset { get; set; }

        [DataMember]
        public int? ChinZMotorLogicalHomeOffset { get; set; }

        [DataMember]
        public int? CornealLensMotorLogicalHomeOffset { get; set; }

        [DataMember]
        public int? FixationOffsetX { get; set; }

        [DataMember]
        public int? FixationOffsetY { get; set; }

        [DataMember]
        public float? LsLoSldInfoCurrent { get; set; }

        [DataMember]
        public float? OctSldInfoCurrent { get; set; }

        [DataMember]
        public int? OcularLensMotorLogicalHomeOffset { get; set; }

        [DataMember]
        public int? PMotorInitialOperationPosition { get; set; }

        [DataMember]
        public int? PMotorLogicalHomeOffset { get; set; }

        [DataMember]
        public int? RefArmMotorLogicalHomeOffset { get; set; }

        #endregion

        public FirmwareCalibration ToFirmwareCalibration()
        {
            // Nested initializers such as ChinXMotor = { ... } set members on the sub-objects the
            // FirmwareCalibration constructor already created; they do not create new ones. This
            // step therefore depends on those sub-objects being non-null after construction.
            var firmwareCalibration = new FirmwareCalibration
            {
                ChinXMotor = {LogicalHomeOffset = ChinXMotorLogicalHomeOffset},
                ChinYMotor = { LogicalHomeOffset = ChinYMotorLogicalHomeOffset },
                ChinZMotor = { LogicalHomeOffset = ChinZMotorLogicalHomeOffset },
                CRMotor = { LogicalHomeOffset = CornealLensMotorLogicalHomeOffset },
                Fixation = { OffsetX = FixationOffsetX, OffsetY = FixationOffsetY },
                LsloSld = { Current = LsLoSldInfoCurrent },
                OctSld = { Current = OctSldInfoCurrent },
                OcularLensMotor = { LogicalHomeOffset = OcularLensMotorLogicalHomeOffset },
                PMotor = { InitialOperatingPosition = PMotorInitialOperationPosition, LogicalHomeOffset = PMotorLogicalHomeOffset },
                RefArmMotor = { LogicalHomeOffset = RefArmMotorLogicalHomeOffset },
            };

            return firmwareCalibration;
        }
    }
}
