/*
 * Forwards every IScanDataService operation to a remote client from the base class, so callers can
 * use this wrapper wherever the contract is expected. Each method repeats the same three steps. It
 * fetches the client from CheckConnection, wraps the remote call in a delegate that captures that
 * client and the arguments, and passes the client, the delegate and its own method name to
 * CallService. Operations that return a value use RemoteServiceCallDelegate<T> and return
 * CallService's result, while void operations use the non-generic delegate. Every operation is
 * keyed by the pair acquisitionDataInstanceId and ScanDataInstanceId, which are forwarded
 * unchanged.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// The class derives from BaseProxyWrapper&lt;IScanDataService&gt; and also implements the
    /// contract itself, so any operation added to IScanDataService needs a matching forwarding
    /// method here.
    /// </summary>
    internal class ScanDataProxyWrapper : BaseProxyWrapper<IScanDataService>, IScanDataService
    {
        /// <summary>
        /// The contract name reaches the base constructor as a literal string, so renaming the
        /// interface does not update it.
        /// </summary>
        internal ScanDataProxyWrapper(BindingCode bindingCode)
            : base(bindingCode, "IScanDataService")
        {}
        
        public String GetAlgorithmVersion(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            // The client is fetched once, before the delegate is built, so the lambda and
            // CallService both refer to this same instance.
            IScanDataService client = CheckConnection();
            // Building the delegate does not contact the service; the remote call runs only when
            // CallService invokes it, and its return value becomes this method's result.
            RemoteServiceCallDelegate<String> call = () =>
            {
                return client.GetAlgorithmVersion(acquisitionDataInstanceId, instanceId);
            };
            // The StackFrame is created in the wrapper method and not inside the lambda, so the
            // name passed along is the enclosing method's name and not the anonymous delegate's.
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// Void operations follow the same pattern with the non-generic RemoteServiceCallDelegate,
        /// and nothing is returned to the caller.
        /// </summary>
        public void SetAlgorithmVersion(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, String algorithmVersion)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.SetAlgorithmVersion(acquisitionDataInstanceId, instanceId, algorithmVersion);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// The FrameDataData object is handed to the client as it is; this wrapper makes no copy
        /// and no check.
        /// </summary>
        public void AppendFrameDataFrameData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, FrameDataData data)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.AppendFrameDataFrameData(acquisitionDataInstanceId, instanceId, data);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// numBytes travels separately from pixelData and is not compared with the array's length
        /// here, so the caller and the service must keep the two consistent.
        /// </summary>
        public void AppendFrameDataPixelData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, Byte[] pixelData, int numBytes)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.AppendFrameDataPixelData(acquisitionDataInstanceId, instanceId, pixelData, numBytes);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// The full pixelData array is forwarded together with startIndex and length, and neither
        /// value is checked against the array's bounds in this wrapper.
        /// </summary>
        public void AppendFrameDataPixelDataSubset(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, Byte[] pixelData, int startIndex, int length)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.AppendFrameDataPixelDataSubset(acquisitionDataInstanceId, instanceId, pixelData, startIndex, length);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// This has the same argument shape as AppendFrameDataPixelDataSubset but calls a separate
        /// service operation, so the choice between them depends on the service's behaviour and not
        /// on this wrapper.
        /// </summary>
        public void AppendMultipleFrameData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, Byte[] pixelData, int startIndex, int length)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.AppendMultipleFrameData(acquisitionDataInstanceId, instanceId, pixelData, startIndex, length);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// Getters for frame and scan dimensions return the service's int as it is; this wrapper
        /// caches nothing, so each call builds a new delegate and goes through CallService again.
        /// </summary>
        public int GetFrameHeight(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate<int> call = () =>
            {
                return client.GetFrameHeight(acquisitionDataInstanceId, instanceId);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        public void SetFrameHeight(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int frameHeight)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.SetFrameHeight(acquisitionDataInstanceId, instanceId, frameHeight);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        public int GetFrameWidth(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate<int> call = () =>
            {
                return client.GetFrameWidth(acquisitionDataInstanceId, instanceId);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        public void SetFrameWidth(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int frameWidth)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.SetFrameWidth(acquisitionDataInstanceId, instanceId, frameWidth);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// horizontalSlice and bufferLength are forwarded unchanged; GetSlowBScan below has the
        /// same shape but takes verticalSlice.
        /// </summary>
        public FrameDataData GetFastBScan(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int horizontalSlice, int bufferLength)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate<FrameDataData> call = () =>
            {
                return client.GetFastBScan(acquisitionDataInstanceId, instanceId, horizontalSlice, bufferLength);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// The frame index is not checked against GetNumberOfFrames here.
        /// </summary>
        public FrameDataData GetFrameData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int frame)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate<FrameDataData> call = () =>
            {
                return client.GetFrameData(acquisitionDataInstanceId, instanceId, frame);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// newWidth and newHeight go to the service as given, with no comparison against
        /// GetFrameWidth or GetFrameHeight in this wrapper.
        /// </summary>
        public FrameDataData GetFrameDataSubSampled(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int frame, int newWidth, int newHeight)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate<FrameDataData> call = () =>
            {
                return client.GetFrameDataSubSampled(acquisitionDataInstanceId, instanceId, frame, newWidth, newHeight);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        public FrameDataData GetSlowBScan(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int verticalSlice, int bufferLength)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate<FrameDataData> call = () =>
            {
                return client.GetSlowBScan(acquisitionDataInstanceId, instanceId, verticalSlice, bufferLength);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        public int GetNumberOfFrames(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate<int> call = () =>
            {
                return client.GetNumberOfFrames(acquisitionDataInstanceId, instanceId);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// SetNumberOfFrames and SetFrames both carry a frame count, and this wrapper keeps no
        /// state, so nothing here keeps the two in step.
        /// </summary>
        public void SetNumberOfFrames(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int numberOfFrames)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.SetNumberOfFrames(acquisitionDataInstanceId, instanceId, numberOfFrames);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// The read side returns a LargeDataManifest instead of a byte array, while SetPixelData
        /// below sends a Byte[] directly; the manifest is returned to the caller unchanged.
        /// </summary>
        public LargeDataManifest GetPixelData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate<LargeDataManifest> call = () =>
            {
                return client.GetPixelData(acquisitionDataInstanceId, instanceId);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// pixelData is forwarded as a single Byte[] in one call; unlike the Append methods, it
        /// takes no count and no slice.
        /// </summary>
        public void SetPixelData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, Byte[] pixelData)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.SetPixelData(acquisitionDataInstanceId, instanceId, pixelData);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        public int GetScanDepth(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate<int> call = () =>
            {
                return client.GetScanDepth(acquisitionDataInstanceId, instanceId);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        public int GetScanHeight(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate<int> call = () =>
            {
                return client.GetScanHeight(acquisitionDataInstanceId, instanceId);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        public int GetScanWidth(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate<int> call = () =>
            {
                return client.GetScanWidth(acquisitionDataInstanceId, instanceId);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// numberOfFrames is sent alongside the frames buffer and is not checked against the
        /// buffer's length here.
        /// </summary>
        public void SetFrames(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, Byte[] frames, int numberOfFrames)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.SetFrames(acquisitionDataInstanceId, instanceId, frames, numberOfFrames);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        public void SetImageLength(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int imageLength)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.SetImageLength(acquisitionDataInstanceId, instanceId, imageLength);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// One ScanDataData object goes to the service in a single remote call, and the service
        /// decides what it updates from that object.
        /// </summary>
        public void SetMemberVariables(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, ScanDataData source)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.SetMemberVariables(acquisitionDataInstanceId, instanceId, source);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// Settings travel as an ImageSettingsData object in both directions: GetSettings returns
        /// the service's object and SetSettings forwards the caller's.
        /// </summary>
        public ImageSettingsData GetSettings(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate<ImageSettingsData> call = () =>
            {
                return client.GetSettings(acquisitionDataInstanceId, instanceId);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        public void SetSettings(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, ImageSettingsData settings)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.SetSettings(acquisitionDataInstanceId, instanceId, settings);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// The service is asked instead of anything being tested locally, so the answer costs a
        /// remote call like every other member.
        /// </summary>
        public bool IsNull(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            IScanDataService client = CheckConnection();
            RemoteServiceCallDelegate<bool> call = () =>
            {
                return client.IsNull(acquisitionDataInstanceId, instanceId);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
    }
}
