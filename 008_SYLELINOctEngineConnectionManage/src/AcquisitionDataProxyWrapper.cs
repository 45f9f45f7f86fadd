using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Core;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Proxy wrapper for IAcquisitionDataService service.
    /// </summary>
    class AcquisitionDataProxyWrapper : BaseProxyWrapper<IAcquisitionDataService>, IAcquisitionDataService
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AcquisitionDataProxyWrapper class.
        /// </summary>
        /// <param name="bindingCode">Service binding code.</param>
        internal AcquisitionDataProxyWrapper(BindingCode bindingCode)
            : base(bindingCode, "IAcquisitionDataService")
        {
        }
        #endregion

        #region IAcquisitionDataService Members
        /// <summary>
        /// Gets the acquisition data's acquisition date.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <returns>Acquisition date.</returns>
        public DateTime GetAcquisitionDate(int acquisitionDataInstanceId)
        {
            // The connection is checked before the delegate is built, so a failed check throws
            // here and no remote call is attempted for this method.
            IAcquisitionDataService client = this.CheckConnection();

            // The anonymous delegate captures the client and the instance id, so the remote call
            // runs only when CallService invokes it, not at this line.
            RemoteServiceCallDelegate<DateTime> serviceCall = delegate()
            {
                return client.GetAcquisitionDate(acquisitionDataInstanceId);
            };

            // A StackFrame created with no arguments describes the current method, so its name is
            // the one CallService receives for this call.
            StackFrame stackFrame = new StackFrame();
            // The returned date is whatever CallService yields from the delegate; this wrapper
            // adds no conversion or validation.
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Sets the acquisition data's acquisition date. WARNING: for debug use only.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <param name="value">Acquisition date.</param>
        public void SetAcquisitionDate(int acquisitionDataInstanceId, DateTime value)
        {
            // Setters follow the same check-then-call order as getters; the value is captured by
            // the delegate and sent unchanged.
            IAcquisitionDataService client = this.CheckConnection();

            // The non-generic delegate form is used because the remote setter returns nothing, so
            // CallService has no result to pass back.
            RemoteServiceCallDelegate serviceCall = delegate()
            {
                client.SetAcquisitionDate(acquisitionDataInstanceId, value);
            };

            // The frame name is read inside this method, so moving this line into a helper would
            // record the helper's name instead.
            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Gets whether enhanced depth was enabled for this acquisition data.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <returns>The enhanced depth flag.</returns>
        public bool GetEnhancedDepth(int acquisitionDataInstanceId)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate<bool> serviceCall = delegate()
            {
                // The instance id selects which acquisition data the service reads; no range or
                // existence check is made on the client side.
                return client.GetEnhancedDepth(acquisitionDataInstanceId);
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Sets whether enhanced depth was enabled for this acquisition data. WARNING: for debug use only.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <param name="value">The enhanced depth flag.</param>
        public void SetEnhancedDepth(int acquisitionDataInstanceId, bool value)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // The flag is sent as given, with no local check that the instance id refers to
                // existing acquisition data.
                client.SetEnhancedDepth(acquisitionDataInstanceId, value);
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Gets the eye an acquisition data was acquired for.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <returns>The eye the acquisiotn data was acquired for.</returns>
        public Eye GetEye(int acquisitionDataInstanceId)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate<Eye> serviceCall = delegate()
            {
                // The eye value comes back as the shared Eye enumeration used by the service
                // contract.
                return client.GetEye(acquisitionDataInstanceId);
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Sets the eye an acquisition data was acquired for. WARNING: for debug use only.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <param name="value">The eye the acquisiotn data was acquired for.</param>
        public void SetEye(int acquisitionDataInstanceId, Eye value)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // Any Eye value, including values not named in the enumeration, is forwarded
                // without a local range check.
                client.SetEye(acquisitionDataInstanceId, value);
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Gets the fixation position an acquisition data was acquired for.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <returns>The fixation position the acquisiotn data was acquired for.</returns>
        public Point GetFixationPosition(int acquisitionDataInstanceId)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate<Point> serviceCall = delegate()
            {
                // The fixation position is returned as a WPF Point, which is why this file
                // references WindowsBase.
                return client.GetFixationPosition(acquisitionDataInstanceId);
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Sets the fixation position an acquisition data was acquired for. WARNING: for debug use only.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <param name="value">The fixation position the acquisiotn data was acquired for.</param>
        public void SetFixationPosition(int acquisitionDataInstanceId, Point value)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // The Point is sent as given, with no bounds applied on the client side.
                client.SetFixationPosition(acquisitionDataInstanceId, value);
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Gets the ocular lens position an acquisition data was acquired for.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <returns>The ocular lens position the acquisiotn data was acquired for.</returns>
        public int GetOcularLensPosition(int acquisitionDataInstanceId)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate<int> serviceCall = delegate()
            {
                // The lens position is a plain int with no unit or range enforced here.
                return client.GetOcularLensPosition(acquisitionDataInstanceId);
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Sets the ocular lens position an acquisition data was acquired for. WARNING: for debug use only.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <param name="value">The ocular lens position the acquisiotn data was acquired for.</param>
        public void SetOcularLensPosition(int acquisitionDataInstanceId, int value)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // Negative or out-of-range positions are not rejected locally; any limits are left
                // to the remote service.
                client.SetOcularLensPosition(acquisitionDataInstanceId, value);
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Gets the pattern type of an acquisition data.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <returns>The pattern type the acquisiotn data was acquired with.</returns>
        public PatternType GetPatternType(int acquisitionDataInstanceId)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate<PatternType> serviceCall = delegate()
            {
                // The pattern type is read from the service for the given acquisition data
                // instance.
                return client.GetPatternType(acquisitionDataInstanceId);
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Sets the pattern type of an acquisition data.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <param name="value">The pattern type the acquisiotn data was acquired with.</param>
        public void SetPatternType(int acquisitionDataInstanceId, PatternType value)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // The pattern type is forwarded as given to the remote service.
                client.SetPatternType(acquisitionDataInstanceId, value);
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Gets the reference arm offset an acquisition data was acquired for.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <returns>The reference arm offset the acquisiotn data was acquired for.</returns>
        public int GetReferenceArmOffsetForEnhancedDepth(int acquisitionDataInstanceId)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate<int> serviceCall = delegate()
            {
                // The offset is returned exactly as the service reports it.
                return client.GetReferenceArmOffsetForEnhancedDepth(acquisitionDataInstanceId);
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Sets the reference arm offset an acquisition data was acquired for. WARNING: for debug use only.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <param name="value">The reference arm offset the acquisiotn data was acquired for.</param>
        public void SetReferenceArmOffsetForEnhancedDepth(int acquisitionDataInstanceId, int value)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // The offset is not clamped or validated before it is sent.
                client.SetReferenceArmOffsetForEnhancedDepth(acquisitionDataInstanceId, value);
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }


        /// <summary>
        /// Saves the true raw data from the acquisition data file.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <param name="configFileName">Configuration file to save true raw data with.</param>
        /// <returns>Path to file where the true raw data was saved.</returns>
        public string SaveRawData(int acquisitionDataInstanceId, string configFileName)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate<string> serviceCall = delegate()
            {
                // The config file name is passed through unchanged, including null or an empty
                // string; the returned path is produced by the service.
                return client.SaveRawData(acquisitionDataInstanceId, configFileName);
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Gets whether the service's acquisition data is the null object (not yet validated)
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <returns>Whether the service's acquisition data is the null object (not yet validated).</returns>
        public bool IsNull(int acquisitionDataInstanceId)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate<bool> serviceCall = delegate()
            {
                // This asks the service whether the instance is its null object, so a true result
                // does not mean the wrapper or the connection failed.
                return client.IsNull(acquisitionDataInstanceId);
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Gets the motor positions in volume scans.
        /// </summary>
        /// <param name="acquisitionDataInstanceId">Acquisition data instance id.</param>
        /// <returns>The list of motor positions in this acquisitaion data volume scans.</returns>
        public Collection<MotorPositionData> GetMotorPositions(int acquisitionDataInstanceId)
        {
            IAcquisitionDataService client = this.CheckConnection();

            RemoteServiceCallDelegate<Collection<MotorPositionData>> serviceCall = delegate()
            {
                // The collection is whatever the service returns; it may be empty, and this
                // wrapper neither copies nor filters it.
                return client.GetMotorPositions(acquisitionDataInstanceId);
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }
        #endregion
    }
}
