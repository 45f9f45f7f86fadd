/*
 * Declares a WCF contract that reads and writes the fields of one acquisition record kept by the
 * service: date, eye, enhanced-depth flag, fixation position, lens position, pattern type and
 * reference-arm offset. Every operation takes an int instance id that picks the record, so each
 * call about one record must pass the same id. WCF operations are methods, so each field appears
 * as a Get/Set pair rather than a property.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.Windows;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IAcquisitionDataService
    {
        [OperationContract]
        DateTime GetAcquisitionDate(int acquisitionDataInstanceId);

        [OperationContract]
        void SetAcquisitionDate(int acquisitionDataInstanceId, DateTime value);

        [OperationContract]
        bool GetEnhancedDepth(int acquisitionDataInstanceId);

        [OperationContract]
        void SetEnhancedDepth(int acquisitionDataInstanceId, bool value);

        [OperationContract]
        Eye GetEye(int acquisitionDataInstanceId);

        [OperationContract]
        void SetEye(int acquisitionDataInstanceId, Eye value);

        [OperationContract]
        Point GetFixationPosition(int acquisitionDataInstanceId);

        [OperationContract]
        void SetFixationPosition(int acquisitionDataInstanceId, Point value);

        [OperationContract]
        int GetOcularLensPosition(int acquisitionDataInstanceId);

        [OperationContract]
        void SetOcularLensPosition(int acquisitionDataInstanceId, int value); 

        [OperationContract]
        PatternType GetPatternType(int acquisitionDataInstanceId);

        [OperationContract]
        void SetPatternType(int acquisitionDataInstanceId, PatternType value);

        [OperationContract]
        int GetReferenceArmOffsetForEnhancedDepth(int acquisitionDataInstanceId);

        [OperationContract]
        void SetReferenceArmOffsetForEnhancedDepth(int acquisitionDataInstanceId, int value);

        /// <summary>
        /// Takes the config file name as a string and returns a string result to the caller.
        /// </summary>
        [OperationContract]
        string SaveRawData(int acquisitionDataInstanceId, string configFileName);

        /// <summary>
        /// Answers a bool for the given id without reading any of the record's fields.
        /// </summary>
        [OperationContract]
        bool IsNull(int acquisitionDataInstanceId);

        /// <summary>
        /// WCF serializes the collection into the reply, so the client gets its own copy of the
        /// motor positions, not a live view.
        /// </summary>
        [OperationContract]
        Collection<MotorPositionData> GetMotorPositions(int acquisitionDataInstanceId);
    }
}
