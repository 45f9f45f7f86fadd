using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using System;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Reports component versions, reading them directly in-process when the engine is bound
    /// internally and through the remote session or diagnostics controller otherwise.
    /// </summary>
    public class Versions
    {
        private static ClientSession _clientSession;

        /// <summary>
        /// Must be called before OctEngine is read under a non-internal binding, or that getter
        /// dereferences a null session.
        /// </summary>
        internal static void RegisterClientSession(ClientSession clientSession)
        {
            _clientSession = clientSession;
        }

        public static string OctEngine
        {
            get
            {
                if (OctManager.BindingCode == BindingCode.None)
                    return SYLELIN.OctEngine.Core.Versions.OctEngine;

                // Remote binding: the version comes back from the acquisition proxy in the
                // service, not from the local assembly.
                return _clientSession.AcquisitionControllerProxyWrapper.GetAssemblyVersion();
            }
        }

        /// <summary>
        /// Find out the version of FPGA that is running. An exception will be thrown if the FPGA cannot be read but this
        /// does not mean that the hardware is not working.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the Controller or OctEngine Controller are not initialized</exception>
        /// <exception cref="InvalidOperationException">If the Controller or OctEngine Controller are not created.</exception>
        public static string Fpga
        {
            get
            {
                if (OctManager.BindingCode == BindingCode.None)
                    return SYLELIN.OctEngine.Core.Versions.Fpga;

                // Under a remote binding the FPGA version is read from the diagnostics controller
                // rather than the local engine.
                IDiagnosticsController diagnosticsController = OctManager.DiagnosticController;

                if (diagnosticsController == null)
                {
                    throw new InvalidOperationException("OctEngine Controller not created");
                }

                // A controller that exists but has no firmware controller is treated as not yet
                // initialized.
                if (diagnosticsController.FirmwareController == null)
                {
                    throw new InvalidOperationException("OctEngine Controller not initialized");
                }

                return diagnosticsController.FirmwareController.FpgaVersion;
            }
        }

        /// <summary>
        /// Find out the version of Firmware that is running. An exception will be thrown if the firmware cannot be read but
        /// does not mean that hardware is not working.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the Controller or OctEngine Controller are not initialized</exception>
        /// <exception cref="InvalidOperationException">If the Controller or OctEngine Controller are not created.</exception>
        public static string Firmware
        {
            get
            {
                if (OctManager.BindingCode == BindingCode.None)
                    return SYLELIN.OctEngine.Core.Versions.Firmware;

                // Same lookup as Fpga; only the property read at the end differs.
                IDiagnosticsController diagnosticsController = OctManager.DiagnosticController;

                if (diagnosticsController == null)
                {
                    throw new InvalidOperationException("OctEngine Controller not created");
                }

                if (diagnosticsController.FirmwareController == null)
                {
                    throw new InvalidOperationException("OctEngine Controller not initialized");
                }

                return diagnosticsController.FirmwareController.FirmwareVersion;
            }
        }

        /// <summary>
        /// Find out the version of driver that is running for the camera. An exception will be thrown if the camera cannot be
        /// read but this does not mean that the hardware is not working.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the Controller or OctEngine Controller are not initialized</exception>
        /// <exception cref="InvalidOperationException">If the Controller or OctEngine Controller are not created.</exception>
        public static string CameraDriver
        {
            get
            {
                if (OctManager.BindingCode == BindingCode.None)
                    return SYLELIN.OctEngine.Core.Versions.CameraDriver;

                // Camera driver checks the camera controller instead of the firmware controller
                // before reading.
                IDiagnosticsController diagnosticsController = OctManager.DiagnosticController;

                if (diagnosticsController == null)
                {
                    throw new InvalidOperationException("OctEngine Controller not created");
                }

                if (diagnosticsController.CameraController == null)
                {
                    throw new InvalidOperationException("OctEngine Controller not initialized");
                }

                return diagnosticsController.CameraController.CameraDriverVersion;
            }
        }
    }
}
