/*
 * Mirrors a Core AlignmentPatternDefinition for transport. The constructor copies its pattern
 * type, six pattern file strings and three camera mode numbers into data members, and
 * ToAlignmentPatternDefinition copies them into a new instance. The two directions must stay in
 * step member for member, because a member added to only one of them is silently dropped on the
 * round trip.
 */
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core;


namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class AlignmentPatternDefinitionData
    {
        /// <summary>
        /// The source is read member by member with no null check, so callers must pass an existing
        /// definition.
        /// </summary>
        public AlignmentPatternDefinitionData(AlignmentPatternDefinition alignmentPatternDefinition)
        {
            AlignmentPatternType = alignmentPatternDefinition.AlignmentPatternType;
            LoReFoFastPatternFile_E2VCamera = alignmentPatternDefinition.LoReFoFastPatternFile_E2VCamera;
            LoReFoNormalPatternFile_E2VCamera = alignmentPatternDefinition.LoReFoNormalPatternFile_E2VCamera;
            LoReFoFastPatternFile_PanoptesCamera = alignmentPatternDefinition.LoReFoFastPatternFile_PanoptesCamera;
            LoReFoNormalPatternFile_PanoptesCamera = alignmentPatternDefinition.LoReFoNormalPatternFile_PanoptesCamera;
            OptimizationPatternFile = alignmentPatternDefinition.OptimizationPatternFile;
            NoLoReFoPatternFile = alignmentPatternDefinition.NoLoReFoPatternFile;
            CameraModeLoReFo = alignmentPatternDefinition.CameraModeLoReFo;
            CameraModeNoLoReFo = alignmentPatternDefinition.CameraModeNoLoReFo;
            CameraModeOptimization = alignmentPatternDefinition.CameraModeOptimization;
        }


        [DataMember]
        public AlignmentPatternType AlignmentPatternType { set; get; }

        /// <summary>
        /// The four LoReFo file strings differ only by Fast or Normal and by camera suffix. Each is
        /// copied to the member of the same name in both directions, so adding another camera means
        /// changing the property list, the constructor and the converter together.
        /// </summary>
        [DataMember]
        public string LoReFoFastPatternFile_E2VCamera { set; get; }   

        [DataMember]
        public string LoReFoNormalPatternFile_E2VCamera { set; get; }

        [DataMember]
        public string LoReFoFastPatternFile_PanoptesCamera { set; get; }

        [DataMember]
        public string LoReFoNormalPatternFile_PanoptesCamera { set; get; }

        [DataMember]
        public string OptimizationPatternFile { set; get; }

        [DataMember]
        public string NoLoReFoPatternFile { set; get; }

        /// <summary>
        /// Camera modes travel as plain int values. Nothing here checks their range, so whatever
        /// the core object holds arrives unchanged, and the same holds on the way back.
        /// </summary>
        [DataMember]
        public int CameraModeLoReFo { set; get; }

        [DataMember]
        public int CameraModeNoLoReFo { set; get; }

        [DataMember]
        public int CameraModeOptimization { set; get; }

        public AlignmentPatternDefinition ToAlignmentPatternDefinition()
        {
            return new AlignmentPatternDefinition
            {
                AlignmentPatternType = AlignmentPatternType,
                LoReFoFastPatternFile_E2VCamera = LoReFoFastPatternFile_E2VCamera,
                LoReFoNormalPatternFile_E2VCamera = LoReFoNormalPatternFile_E2VCamera,
                LoReFoFastPatternFile_PanoptesCamera = LoReFoFastPatternFile_PanoptesCamera,
                LoReFoNormalPatternFile_PanoptesCamera = LoReFoNormalPatternFile_PanoptesCamera,
                OptimizationPatternFile = OptimizationPatternFile,
                NoLoReFoPatternFile = NoLoReFoPatternFile,
                CameraModeLoReFo = CameraModeLoReFo,
                CameraModeNoLoReFo = CameraModeNoLoReFo,
                CameraModeOptimization = CameraModeOptimization
            };
        }
    }
}
