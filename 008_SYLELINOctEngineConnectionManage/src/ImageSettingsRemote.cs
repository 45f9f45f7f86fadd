/*
 * Holds image settings (brightness and contrast for color and mono modes, gamma, depth, height and
 * width) locally and pushes each real change back to the service through the client session. The
 * constructor decides where changes go: a nonzero image-settings instance id sends them through
 * the acquisition controller proxy, and otherwise a nonzero scan data id sends them through the
 * scan data proxy together with the acquisition data id. The _isInitialized flag gates every push,
 * so construction and UpdateSettings can fill in values without echoing them back.
 */
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
    public class ImageSettingsRemote : ImageSettings
    {
        /// <summary>
        /// Targets a settings instance held by the acquisition controller; the starting values are
        /// whatever the parameterless base constructor sets.
        /// </summary>
        public ImageSettingsRemote(ClientSession clientSession, ImageSettingsInstanceId imageSettingsInstanceId)
        {
            _clientSession = clientSession;
            _imageSettingsInstanceId = imageSettingsInstanceId;
            // Zero scan data and acquisition data ids make WriteBack take the image-settings
            // branch.
            _scanDataInstanceId = 0;
            _acquisitionDataInstanceId = 0;

            // Set last because _isInitialized starts false: any overridden setter reached while
            // the base constructor runs stores its value without a remote call.
            _isInitialized = true;
        }

        /// <summary>
        /// Same target as the constructor above, but seeded from values already read from the
        /// service. Six values are passed to the base constructor; the color-mode values are
        /// taken in the body.
        /// </summary>
        public ImageSettingsRemote(ClientSession clientSession, ImageSettingsInstanceId imageSettingsInstanceId, ImageSettingsData imageSettingsData)
            : base(imageSettingsData.BrightnessMono, imageSettingsData.ContrastMono, imageSettingsData.Gamma, imageSettingsData.DepthMM, imageSettingsData.HeightMM, imageSettingsData.WidthMM)
        {
            // Assigning through base calls the base setter directly, skipping this class's
            // override and its write-back; the flag is also still false here.
            base.BrightnessColorMode = imageSettingsData.BrightnessColorMode;
            base.ContrastColorMode = imageSettingsData.ContrastColorMode;
            _clientSession = clientSession;
            _imageSettingsInstanceId = imageSettingsInstanceId;
            _scanDataInstanceId = 0;
            _acquisitionDataInstanceId = 0;

            _isInitialized = true;
        }

        /// <summary>
        /// Targets scan data instead. The image-settings id is zero, so WriteBack sends through the
        /// scan data proxy using both the acquisition data id and the scan data id; if
        /// scanDataInstanceId is also zero, changes stay local.
        /// </summary>
        public ImageSettingsRemote(ClientSession clientSession, int acquisitionDataInstanceId, ScanDataInstanceId scanDataInstanceId, ImageSettingsData imageSettingsData)
            : base(imageSettingsData.BrightnessMono, imageSettingsData.ContrastMono, imageSettingsData.Gamma, imageSettingsData.DepthMM, imageSettingsData.HeightMM, imageSettingsData.WidthMM)
        {
            base.BrightnessColorMode = imageSettingsData.BrightnessColorMode;
            base.ContrastColorMode = imageSettingsData.ContrastColorMode;
            _clientSession = clientSession;
            _imageSettingsInstanceId = 0;
            _scanDataInstanceId = scanDataInstanceId;
            _acquisitionDataInstanceId = acquisitionDataInstanceId;

            _isInitialized = true;
        }

        /// <summary>
        /// Applies values read from the service. The flag is cleared first so each assignment below
        /// goes through the overriding setter and updates the local value without sending it back;
        /// it is set again at the end so later edits are pushed.
        /// </summary>
        public void UpdateSettings(ImageSettingsData imageSettingsData)
        {
            _isInitialized = false;

            BrightnessColorMode = imageSettingsData.BrightnessColorMode;
            BrightnessMono = imageSettingsData.BrightnessMono;

            ContrastColorMode = imageSettingsData.ContrastColorMode;
            ContrastMono = imageSettingsData.ContrastMono;

            DepthMM = imageSettingsData.DepthMM;
            Gamma = imageSettingsData.Gamma;
            HeightMM = imageSettingsData.HeightMM;
            WidthMM = imageSettingsData.WidthMM;

            _isInitialized = true;
        }

        /// <summary>
        /// Only the setter is overridden, so this.BrightnessColorMode below reads the base getter
        /// and returns the value held before this assignment.
        /// </summary>
        public override double BrightnessColorMode
        {
            set
            {
                // The value is always stored, but the remote call is made only when it differs by
                // exact double comparison: setting 1.5 over 1.5 sends nothing, and setting 1.5
                // over 1.4 sends once. NaN never equals itself, so assigning NaN always writes
                // back.
                bool update = true;
                if (this.BrightnessColorMode == value)
                {
                    update = false;
                }
                base.BrightnessColorMode = value;
                if (update)
                {
                    WriteBack();
                }
            }
        }

        /// <summary>
        /// This setter and the five after it follow the same store-then-push-if-changed pattern as
        /// BrightnessColorMode.
        /// </summary>
        public override double BrightnessMono
        {
            set
            {
                bool update = true;
                if (this.BrightnessMono == value)
                {
                    update = false;
                }
                base.BrightnessMono = value;
                if (update)
                {
                    WriteBack();
                }
            }
        }

        public override double ContrastColorMode
        {
            set
            {
                bool update = true;
                if (this.ContrastColorMode == value)
                {
                    update = false;
                }
                base.ContrastColorMode = value;
                if (update)
                {
                    WriteBack();
                }
            }
        }

        public override double ContrastMono
        {
            set
            {
                bool update = true;
                if (this.ContrastMono == value)
                {
                    update = false;
                }
                base.ContrastMono = value;
                if (update)
                {
                    WriteBack();
                }
            }
        }

        public override double DepthMM
        {
            set
            {
                bool update = true;
                if (this.DepthMM == value)
                {
                    update = false;
                }
                base.DepthMM = value;
                if (update)
                {
                    WriteBack();
                }
            }
        }

        public override double Gamma
        {
            set
            {
                bool update = true;
                if (this.Gamma == value)
                {
                    update = false;
                }
                base.Gamma = value;
                if (update)
                {
                    WriteBack();
                }
            }
        }

        public override double HeightMM
        {
            set
            {
                bool update = true;
                if (this.HeightMM == value)
                {
                    update = false;
                }
                base.HeightMM = value;
                if (update)
                {
                    WriteBack();
                }
            }
        }

        public override double WidthMM
        {
            set
            {
                bool update = true;
                if (this.WidthMM == value)
                {
                    update = false;
                }
                base.WidthMM = value;
                if (update)
                {
                    WriteBack();
                }
            }
        }

        /// <summary>
        /// Sends the current settings to whichever remote target the constructor chose, or sends
        /// nothing.
        /// </summary>
        private void WriteBack()
        {
            // Skips the call while a constructor or UpdateSettings is filling in values.
            if (!_isInitialized)
            {
                return;
            }

            // If both ids are zero, there is no remote target and the change stays local.
            if (_imageSettingsInstanceId != 0 || _scanDataInstanceId != 0)
            {
                // The image-settings id takes precedence; each constructor sets at most one of the
                // two ids to a caller's value.
                if (_imageSettingsInstanceId != 0)
                {
                    // The ImageSettingsData is built from this whole object, not from the changed
                    // property alone.
                    _clientSession.AcquisitionControllerProxyWrapper.SetImageSettings(_imageSettingsInstanceId, new ImageSettingsData(this));
                }
                else
                {
                    // The scan data path needs the acquisition data id as well as the scan data
                    // id.
                    _clientSession.ScanDataProxyWrapper.SetSettings(_acquisitionDataInstanceId, _scanDataInstanceId, new ImageSettingsData(this));
                }
            }
        }

        /// <summary>
        /// Used only by WriteBack to reach the proxy wrappers.
        /// </summary>
        private ClientSession _clientSession;
        /// <summary>
        /// Set from a caller only by the first two constructors; it is zero otherwise.
        /// </summary>
        private ImageSettingsInstanceId _imageSettingsInstanceId;
        private ScanDataInstanceId _scanDataInstanceId;
        /// <summary>
        /// Set only by the third constructor and read only on the scan data path.
        /// </summary>
        private int _acquisitionDataInstanceId;
        /// <summary>
        /// False while values are being applied; WriteBack does nothing then.
        /// </summary>
        private bool _isInitialized;
    }
}
