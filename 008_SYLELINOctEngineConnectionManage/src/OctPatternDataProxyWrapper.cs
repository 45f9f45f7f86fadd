/*
 * Forwards each IOctPatternDataService operation to a remote client supplied by the
 * BaseProxyWrapper base. The operations cover per-acquisition brightness, contrast, gamma,
 * correction vectors, scan settings, signal strength, processing status and fovea location. Each
 * operation follows the same sequence: CheckConnection yields the client, and an anonymous
 * delegate captures that client and the arguments. CallService then receives the client, the
 * delegate and the calling method's name read from the current stack frame. Getters use the
 * generic delegate and return CallService's value; setters use the untyped delegate and return
 * nothing.
 */
using System;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Core;
using System.Diagnostics;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Deriving from the generic base over the same contract it implements lets this class stand
    /// wherever IOctPatternDataService is expected, while the base supplies CheckConnection and
    /// CallService.
    /// </summary>
    internal class OctPatternDataProxyWrapper : BaseProxyWrapper<IOctPatternDataService>,  IOctPatternDataService
    {
        /// <summary>
        /// The base receives the binding code and the contract's name as a string; the body adds
        /// nothing.
        /// </summary>
        internal OctPatternDataProxyWrapper(BindingCode bindingCode) : base(bindingCode, "IOctPatternDataService")
        {
            
        }

        public double GetBrightnessColorMode(int acquisitionDataInstanceId)
        {
            // CheckConnection runs before the delegate is built, so the client captured below is
            // the one it returned, and the same local is also handed to CallService.
            IOctPatternDataService client = CheckConnection();
            // The anonymous method captures client and acquisitionDataInstanceId; its body does
            // not run here, only when the delegate is invoked.
            RemoteServiceCallDelegate<double> remoteServiceCall = delegate
                {
                    return client.GetBrightnessColorMode(acquisitionDataInstanceId);
                };

            // new StackFrame() describes this method's own frame, so GetMethod().Name gives its
            // name, here "GetBrightnessColorMode", which CallService receives with the client and
            // delegate.
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Setters use the non-generic RemoteServiceCallDelegate because the remote call returns
        /// nothing; the value to store reaches the remote side only as a captured variable.
        /// </summary>
        public void SetBrightnessColorMode(int acquisitionDataInstanceId, double brightnessColorMode)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SetBrightnessColorMode(acquisitionDataInstanceId, brightnessColorMode);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Mono brightness is a separate remote value from the colour-mode brightness above, read
        /// through the same acquisition id.
        /// </summary>
        public double GetBrightnessMono(int acquisitionDataInstanceId)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate<double> remoteServiceCall = delegate
            {
                return client.GetBrightnessMono(acquisitionDataInstanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void SetBrightnessMono(int acquisitionDataInstanceId, double brightnessMono)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SetBrightnessMono(acquisitionDataInstanceId, brightnessMono);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Contrast getters and setters mirror the brightness pair: one value for colour mode, one
        /// for mono.
        /// </summary>
        public double GetContrastColorMode(int acquisitionDataInstanceId)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate<double> remoteServiceCall = delegate
            {
                return client.GetContrastColorMode(acquisitionDataInstanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void SetContrastColorMode(int acquisitionDataInstanceId, double contrastColorMode)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SetContrastColorMode(acquisitionDataInstanceId, contrastColorMode);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public double GetContrastMono(int acquisitionDataInstanceId)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate<double> remoteServiceCall = delegate
            {
                return client.GetContrastMono(acquisitionDataInstanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void SetContrastMono(int acquisitionDataInstanceId, double contrastMono)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SetContrastMono(acquisitionDataInstanceId, contrastMono);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The int[] is returned exactly as CallService gives it back; this wrapper neither checks
        /// its length nor copies it.
        /// </summary>
        public int[] GetCorrectionVector(int acquisitionDataInstanceId)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate<int[]> remoteServiceCall = delegate
            {
                return client.GetCorrectionVector(acquisitionDataInstanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// correctionVector is forwarded without a null or length check.
        /// </summary>
        public void SetCorrectionVector(int acquisitionDataInstanceId, int[] correctionVector)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SetCorrectionVector(acquisitionDataInstanceId, correctionVector);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Same flow as GetCorrectionVector, but it calls the separate remote member
        /// GetCorrectionVector2.
        /// </summary>
        public int[] GetCorrectionVector2(int acquisitionDataInstanceId)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate<int[]> remoteServiceCall = delegate
            {
                return client.GetCorrectionVector2(acquisitionDataInstanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The parameter is named correctionVector like the first setter, yet it is forwarded to
        /// SetCorrectionVector2.
        /// </summary>
        public void SetCorrectionVector2(int acquisitionDataInstanceId, int[] correctionVector)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SetCorrectionVector2(acquisitionDataInstanceId, correctionVector);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Gamma is read as a double with no range check on this side.
        /// </summary>
        public double GetGamma(int acquisitionDataInstanceId)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate<double> remoteServiceCall = delegate
            {
                return client.GetGamma(acquisitionDataInstanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void SetGamma(int acquisitionDataInstanceId, double gamma)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SetGamma(acquisitionDataInstanceId, gamma);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// This public GetPatternType is chosen when the call is made through an
        /// OctPatternDataProxyWrapper reference. Calls through an IOctPatternDataService reference
        /// go to the explicit implementation further down, whose body is identical.
        /// </summary>
        public PatternType GetPatternType(int acquisitionDataInstanceId)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate<PatternType> remoteServiceCall = delegate
            {
                return client.GetPatternType(acquisitionDataInstanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// No null check is made here on the returned ScanPatternSettingsData.
        /// </summary>
        public ScanPatternSettingsData GetScanPatternSettings(int acquisitionDataInstanceId)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate<ScanPatternSettingsData> remoteServiceCall = delegate
            {
                return client.GetScanPatternSettings(acquisitionDataInstanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The settings object is passed through unchanged, with no null check.
        /// </summary>
        public void SetScanPatternSettings(int acquisitionDataInstanceId, ScanPatternSettingsData scanPatternSettingsData)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SetScanPatternSettings(acquisitionDataInstanceId, scanPatternSettingsData);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Signal strength has both a getter and a setter, so the value can be written back as well
        /// as read.
        /// </summary>
        public double GetSignalStrength(int acquisitionDataInstanceId)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate<double> remoteServiceCall = delegate
            {
                return client.GetSignalStrength(acquisitionDataInstanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void SetSignalStrength(int acquisitionDataInstanceId, double signalStrength)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SetSignalStrength(acquisitionDataInstanceId, signalStrength);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Returns a ProcessingCompleteStatus; SetEnhancedRasterScanDataReady below writes the same
        /// remote value.
        /// </summary>
        public ProcessingCompleteStatus GetEnhancedRasterScanDataReady(int acquisitionDataInstanceId)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate<ProcessingCompleteStatus> remoteServiceCall = delegate
            {
                return client.GetEnhancedRasterScanDataReady(acquisitionDataInstanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Despite the name, this returns only a ProcessingCompleteStatus; the coordinates come
        /// from GetFoveaLocation.
        /// </summary>
        public ProcessingCompleteStatus GetFoveaFindResults(int acquisitionDataInstanceId)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate<ProcessingCompleteStatus> remoteServiceCall = delegate
            {
                return client.GetFoveaFindResults(acquisitionDataInstanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The float pair is returned as the Tuple the remote call produces; nothing here says
        /// which item is which axis.
        /// </summary>
        public Tuple<float, float> GetFoveaLocation(int acquisitionDataInstanceId)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate<Tuple<float, float>> remoteServiceCall = delegate
            {
                return client.GetFoveaLocation(acquisitionDataInstanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// As an explicit interface implementation, this is reachable only through an
        /// IOctPatternDataService reference, and it runs the same steps as the public
        /// GetPatternType.
        /// </summary>
        PatternType IOctPatternDataService.GetPatternType(int acquisitionDataInstanceId)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate<PatternType> remoteServiceCall = delegate
            {
                return client.GetPatternType(acquisitionDataInstanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// This is the write side of GetEnhancedRasterScanDataReady, taking the status under the
        /// generic name value.
        /// </summary>
        public void SetEnhancedRasterScanDataReady(int acquisitionDataInstanceId, ProcessingCompleteStatus value)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SetEnhancedRasterScanDataReady(acquisitionDataInstanceId, value);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// This is the write side of GetFoveaFindResults; the status is forwarded unchanged.
        /// </summary>
        public void SetFoveaFindResults(int acquisitionDataInstanceId, ProcessingCompleteStatus value)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SetFoveaFindResults(acquisitionDataInstanceId, value);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// location is forwarded as given, with no null check on the Tuple.
        /// </summary>
        public void SetFoveaLocation(int acquisitionDataInstanceId, Tuple<float, float> location)
        {
            IOctPatternDataService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SetFoveaLocation(acquisitionDataInstanceId, location);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }
    }
}
