/*
 * Presents an acquisition data object held on the remote side, identified by an instance id,
 * through the `AcquisitionData` API. Scalar properties pass each get and set straight to the
 * session's `AcquisitionDataProxyWrapper`, so nothing is copied locally. Each scan-data property
 * first asks `ScanDataProxyWrapper` whether its slot is null. It then keeps one cached child
 * client per slot, creating it on the first non-null read and disposing it once the slot reads
 * null. The OCT pattern client is made once in the constructor. `ResetObjectState` passes down to
 * every child client that exists at that moment.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Diagnostics;

using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Devices;

using SYLELIN.OctEngine.Wcf.Data;

using System.ServiceModel;

using System.Windows;

namespace SYLELIN.OctEngine.ConnectionManager
{

    class AcquisitionDataClient : AcquisitionData
    {
        /// <summary>
        /// Selects which remote acquisition data object every proxy call addresses; it is also
        /// handed to each child client so they read from the same object.
        /// </summary>
        readonly int _acquisitionDataInstanceId;
        readonly ClientSession _clientSession;
        /// <summary>
        /// Built once in the constructor and returned as the same object by OctData for the life of
        /// this client, unlike the scan-data clients, which come and go with their slots.
        /// </summary>
        readonly OctPatternDataClient _octPatternData;

        /// <summary>
        /// One cached child client per scan-data slot; each stays null until its getter first finds
        /// the slot non-null, and is disposed and set back to null when the slot is later reported
        /// null.
        /// </summary>
        FundusScanDataClient _externalFundusData;
        FundusScanDataClient _fundusData;
        FundusScanDataClient _fundusDataCirrusFormat;
        LoReFoScanDataClient _loReFoData;
        LoReFoScanDataClient _loReFoDataCirrusFormat;
        public AcquisitionDataClient(ClientSession clientSession, int acquisitionDataInstanceId)
        {
            this._acquisitionDataInstanceId = acquisitionDataInstanceId;
            this._clientSession = clientSession;
            // Shares this session and instance id, so the pattern client talks to the same remote
            // acquisition data object.
            this._octPatternData = new OctPatternDataClient(this._clientSession, this._acquisitionDataInstanceId);
        }
        public override DateTime AcquisitionDate
        {
            get
            {
                return _clientSession.AcquisitionDataProxyWrapper.GetAcquisitionDate(_acquisitionDataInstanceId);
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Like the other scalar properties, each read or write is its own remote call, so a read
        /// returns the remote value at that moment rather than the last value set here.
        /// </summary>
        public override bool EnhancedDepth
        {
            get
            {
                return _clientSession.AcquisitionDataProxyWrapper.GetEnhancedDepth(this._acquisitionDataInstanceId);
            }
            set
            {
                _clientSession.AcquisitionDataProxyWrapper.SetEnhancedDepth(this._acquisitionDataInstanceId, value);
            }
        }
        public override FundusScanData ExternalFundusData
        {
            get
            {
                // The null check is a remote call on every read, even when a client is cached.
                // Example: a first read with a non-null slot creates the client, and a second read
                // returns that same object. Once the slot reads null, the cached client is
                // disposed and null is returned. A later non-null read then creates a fresh
                // client, so callers should not hold on to an old one.
                if (this._clientSession.ScanDataProxyWrapper.IsNull(this._acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataExternalFundusData))
                {
                    if (this._externalFundusData != null)
                        this._externalFundusData.Dispose();
                    this._externalFundusData = null;
                    return null;
                }
                else
                {
                    if (this._externalFundusData == null)
                        this._externalFundusData = new FundusScanDataClient(this._clientSession, this._acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataExternalFundusData);
                    return this._externalFundusData;
                }
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }
        public override Eye Eye
        {
            get
            {
                return _clientSession.AcquisitionDataProxyWrapper.GetEye(_acquisitionDataInstanceId);
            }
            set
            {
                _clientSession.AcquisitionDataProxyWrapper.SetEye(_acquisitionDataInstanceId, value);
            }
        }

        public override Point FixationPosition
        {
            get
            {
                return _clientSession.AcquisitionDataProxyWrapper.GetFixationPosition(_acquisitionDataInstanceId);
            }
            set
            {
                _clientSession.AcquisitionDataProxyWrapper.SetFixationPosition(_acquisitionDataInstanceId, value);
            }
        }
        public override FundusScanData FundusData
        {
            get
            {
                // Same check-then-cache sequence as ExternalFundusData, keyed to the
                // AcquisitionDataFundusData slot and cached in _fundusData.
                if (this._clientSession.ScanDataProxyWrapper.IsNull(this._acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataFundusData))
                {
                    if (this._fundusData != null)
                        this._fundusData.Dispose();
                    this._fundusData = null;
                    return null;
                }
                else
                {
                    if (this._fundusData == null)
                        this._fundusData = new FundusScanDataClient(this._clientSession, this._acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataFundusData);
                    return this._fundusData;
                }
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }
        public override FundusScanData FundusDataCirrusFormat
        {
            get
            {
                // Same sequence again for its own slot; the Cirrus-format client is cached apart
                // from _fundusData, so the two can exist, be disposed or be recreated
                // independently.
                if (this._clientSession.ScanDataProxyWrapper.IsNull(this._acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataFundusDataCirrusFormat))
                {
                    if (this._fundusDataCirrusFormat != null)
                        this._fundusDataCirrusFormat.Dispose();
                    this._fundusDataCirrusFormat = null;
                    return null;
                }
                else
                {
                    if (this._fundusDataCirrusFormat == null)
                        this._fundusDataCirrusFormat = new FundusScanDataClient(this._clientSession, this._acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataFundusDataCirrusFormat);
                    return this._fundusDataCirrusFormat;
                }
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }
        public override LoReFoScanData LoReFoData
        {
            get
            {
                // Same sequence for the LoReFo slot, but it builds a LoReFoScanDataClient instead
                // of a fundus client.
                if (this._clientSession.ScanDataProxyWrapper.IsNull(this._acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataLoReFoData))
                {
                    if (this._loReFoData != null)
                        this._loReFoData.Dispose();
                    this._loReFoData = null;
                    return null;
                }
                else
                {
                    if (this._loReFoData == null)
                        this._loReFoData = new LoReFoScanDataClient(this._clientSession, this._acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataLoReFoData);
                    return this._loReFoData;
                }
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }
        public override LoReFoScanData LoReFoDataCirrusFormat
        {
            get
            {
                if (this._clientSession.ScanDataProxyWrapper.IsNull(this._acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataLoReFoDataCirrusFormat))
                {
                    if (this._loReFoDataCirrusFormat != null)
                        this._loReFoDataCirrusFormat.Dispose();
                    this._loReFoDataCirrusFormat = null;
                    return null;
                }
                else
                {
                    if (this._loReFoDataCirrusFormat == null)
                        this._loReFoDataCirrusFormat = new LoReFoScanDataClient(this._clientSession, this._acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataLoReFoDataCirrusFormat);
                    return this._loReFoDataCirrusFormat;
                }
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }
        public override Dictionary<MotorType, int> MotorPositions
        {
            get
            {
                // A new dictionary is built on every read, so changing the returned dictionary
                // sends nothing back to the remote side.
                Dictionary<MotorType, int> motorPositions = new Dictionary< MotorType, int>();

                System.Collections.ObjectModel.Collection<MotorPositionData> mpData = _clientSession.AcquisitionDataProxyWrapper.GetMotorPositions(this._acquisitionDataInstanceId);

                foreach (MotorPositionData mp in mpData)
                {
                    // Dictionary.Add throws ArgumentException if the remote list holds the same
                    // MotorType twice, so one duplicate makes the whole read fail.
                    motorPositions.Add(mp.MotorType, mp.MotorPosition);
                }

                return motorPositions;
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }
        public override int OcluarLensPosition
        {
            get
            {
                return _clientSession.AcquisitionDataProxyWrapper.GetOcularLensPosition(_acquisitionDataInstanceId);
            }
            set
            {
                _clientSession.AcquisitionDataProxyWrapper.SetOcularLensPosition(_acquisitionDataInstanceId, value);
            }
        }

        public override OctPatternData OctData
        {
            get
            {
                // Returned without any remote call, since this client was fixed at construction.
                return _octPatternData;
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }
        public override PatternType PatternType
        {
            get
            {
                return _clientSession.AcquisitionDataProxyWrapper.GetPatternType(_acquisitionDataInstanceId);

            }
            set
            {
                _clientSession.AcquisitionDataProxyWrapper.SetPatternType(_acquisitionDataInstanceId, value);
            }
        }

        public override int ReferenceArmOffsetForEnhancedDepth
        {
            get
            {
                return this._clientSession.AcquisitionDataProxyWrapper.GetReferenceArmOffsetForEnhancedDepth(this._acquisitionDataInstanceId);
            }
            set
            {
                _clientSession.AcquisitionDataProxyWrapper.SetReferenceArmOffsetForEnhancedDepth(this._acquisitionDataInstanceId, value);
            }
        }

        /// <summary>
        /// Save the current Acquisition Data to a file. The files are stored to the data path found in the Engine configuration file.
        /// </summary>
        /// <param name="pathOctEngineConfig"></param>   
        public string SaveRawData(string pathOctEngineConfig)
        {
            // Returns whatever string the remote SaveRawData call yields; the configuration path
            // is passed through unchanged.
            return _clientSession.AcquisitionDataProxyWrapper.SaveRawData(_acquisitionDataInstanceId, pathOctEngineConfig);
        }

        /// <summary>
        /// Only child clients already created are reset; slots never read, or last read as null,
        /// are skipped. The cache is not cleared, so the same child objects stay in use afterwards.
        /// </summary>
        public void ResetObjectState()
        {
            if (this._externalFundusData != null)
                this._externalFundusData.ResetObjectState();

            if (this._fundusData != null)
                this._fundusData.ResetObjectState();

            if (this._fundusDataCirrusFormat != null)
                this._fundusDataCirrusFormat.ResetObjectState();

            if (this._loReFoData != null)
                this._loReFoData.ResetObjectState();

            if (this._loReFoDataCirrusFormat != null)
                this._loReFoDataCirrusFormat.ResetObjectState();

            // _octPatternData is readonly and assigned with new in the constructor, so this branch
            // is always taken.
            if (this._octPatternData != null)
                this._octPatternData.ResetObjectState();
        }
  }
}

#pragma warning restore 1591
