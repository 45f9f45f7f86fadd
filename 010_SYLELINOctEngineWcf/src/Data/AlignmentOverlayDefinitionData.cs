/*
 * Carries one alignment overlay setting across the service boundary. The constructor copies the
 * six values of a Core.AlignmentOverlayDefinition into serializable members, and
 * ToAlignmentOverlayDefinition builds a new core object from them on the receiving side.
 */
using System.Runtime.Serialization;


namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class AlignmentOverlayDefinitionData
    {
        public AlignmentOverlayDefinitionData(Core.AlignmentOverlayDefinition alignmentOverlayDefinition)
        {
            // A null source is allowed and leaves every member at its default: the enum at its
            // zero value, both radii and both offsets at 0, and Show false. A later
            // ToAlignmentOverlayDefinition then returns a core object holding those defaults
            // rather than null.
            if (alignmentOverlayDefinition == null) return;

            AlignmentOverlayType = alignmentOverlayDefinition.AlignmentOverlayType;
            Radius1 = alignmentOverlayDefinition.Radius1;
            Radius2 = alignmentOverlayDefinition.Radius2;
            Show = alignmentOverlayDefinition.Show;
            XOffset = alignmentOverlayDefinition.XOffset;
            YOffset = alignmentOverlayDefinition.YOffset;
        }
        /// The AlignmentOverlayType, i.e. whether it's an OCT Edge or Cross hair overlay.
        [DataMember]
        public Core.AlignmentOverlayType AlignmentOverlayType { set; get; }

        /// The first radius in pixels.
        [DataMember]
        public double Radius1 { set; get; }

        /// The second radius in pixels.
        [DataMember]
        public double Radius2 { set; get; }

        /// If true, this overlay should be shown (used by OCT Edge).
        [DataMember]
        public bool Show { set; get; }

        /// The X offset from the center of the camera image.
        [DataMember]
        public double XOffset { set; get; }

        /// The Y offset from the center of the camera image.
        [DataMember]
        public double YOffset { set; get; }
        /// <summary>
        /// Returns a new core object on every call, so changes made to it never flow back into this
        /// data object.
        /// </summary>
        public Core.AlignmentOverlayDefinition ToAlignmentOverlayDefinition()
        {
            return new Core.AlignmentOverlayDefinition
            {
                AlignmentOverlayType = AlignmentOverlayType, 
                Radius1 = Radius1, 
                Radius2 = Radius2,
                Show = Show, 
                XOffset = XOffset, 
                YOffset=YOffset
            };

        }
    }
}
