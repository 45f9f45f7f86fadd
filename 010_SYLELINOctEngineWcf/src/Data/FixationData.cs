/*
 * Copies the twelve fixation settings of a FirmwareBridge Fixation into flat nullable data members
 * and back. The constructor reads them, and ToFixation writes them into a new Fixation through an
 * object initializer. Both lists must name the same twelve members, or a value is silently lost in
 * one direction.
 */
using System.Runtime.Serialization;
using SYLELIN.SDOCT.FirmwareBridge.FirmwareClasses;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class FixationData
    {

        /// <summary>
        /// The source must be non-null, since every line reads from it.
        /// </summary>
        public FixationData(Fixation fixation)
        {
            BacklightIntensityOff = fixation.BacklightIntensityOff;
            BacklightIntensityOn = fixation.BacklightIntensityOn;
            // Two names are spelled out on this side: BlinkPeriodMillisec becomes
            // BlinkPeriodMillisecond and SlewVelocityMillisecPerStep becomes
            // SlewVelocityMillisecondsPerStep. ToFixation maps both back.
            BlinkPeriodMillisecond = fixation.BlinkPeriodMillisec;
            ChinFixCoordinationVelocity = fixation.ChinFixCoordinationVelocity;
            ChinXMillimeterPerFixationXPixel = fixation.ChinXMillimeterPerFixationXPixel;
            ChinYMillimeterPerFixationYPixel = fixation.ChinYMillimeterPerFixationYPixel;
            FixationDisplayHeightPixels = fixation.FixationDisplayHeightPixels;
            FixationDisplayWidthPixels = fixation.FixationDisplayWidthPixels;
            FixationFOVScaleX = fixation.FixationFOVScaleX;
            FixationFOVScaleY = fixation.FixationFOVScaleY;
            SlewStepSizePixelsPerStep = fixation.SlewStepSizePixelsPerStep;
            SlewVelocityMillisecondsPerStep = fixation.SlewVelocityMillisecPerStep;
        }

        #region Data Information
        /// <summary>
        /// Nullable, so a setting the source leaves null reaches the other side as null, not as 0.
        /// </summary>
        [DataMember]
        public int? BacklightIntensityOff { get; set; }

        [DataMember]
        public int? BacklightIntensityOn { get; set; }

        [DataMember]
        public int? BlinkPeriodMillisecond { get; set; }

        [DataMember]
        public float? ChinFixCoordinationVelocity { get; set; }

        [DataMember]
        public float? ChinXMillimeterPerFixationXPixel { get; set; }

        [DataMember]
        public float? ChinYMillimeterPerFixationYPixel { get; set; }

        [DataMember]
        public int? FixationDisplayHeightPixels { get; set; }

        [DataMember]
        public int? FixationDisplayWidthPixels { get; set; }

        [DataMember]
        public float? FixationFOVScaleX { get; set; }

        [DataMember]
        public float? FixationFOVScaleY { get; set; }

        /// <summary>
        /// Step size and step period both travel as whole numbers, and no bounds are checked in
        /// either direction.
        /// </summary>
        [DataMember]
        public int? SlewStepSizePixelsPerStep { get; set; }

        [DataMember]
        public int? SlewVelocityMillisecondsPerStep { get; set; }

        #endregion

        /// <summary>
        /// Returns a new Fixation on each call; members outside these twelve keep whatever the
        /// Fixation constructor gives them.
        /// </summary>
        public Fixation ToFixation()
        {
            var fixation = new Fixation
            {
                BacklightIntensityOff = BacklightIntensityOff,
                BacklightIntensityOn = BacklightIntensityOn,
                BlinkPeriodMillisec = BlinkPeriodMillisecond,
                ChinFixCoordinationVelocity = ChinFixCoordinationVelocity,
                ChinXMillimeterPerFixationXPixel = ChinXMillimeterPerFixationXPixel,
                ChinYMillimeterPerFixationYPixel = ChinYMillimeterPerFixationYPixel,
                FixationDisplayHeightPixels = FixationDisplayHeightPixels,
                FixationDisplayWidthPixels = FixationDisplayWidthPixels,
                FixationFOVScaleX = FixationFOVScaleX,
                FixationFOVScaleY = FixationFOVScaleY,
                SlewStepSizePixelsPerStep = SlewStepSizePixelsPerStep,
                SlewVelocityMillisecPerStep = SlewVelocityMillisecondsPerStep,
            };

            return fixation;

        }
    }
}
