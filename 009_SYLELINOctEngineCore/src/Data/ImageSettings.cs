/*
 * Holds an image's display settings and physical size and notifies subscribers of each display
 * change. A display setter stores the new value first. Then, only when the value differs from the
 * old one, it calls its protected On method, which raises the matching event. The size setters
 * raise nothing, and the micron values are computed from the millimetre fields on every read. The
 * events are not DataMembers, so a deserialized or copied object starts with no subscribers.
 */
using System;
using System.Runtime.Serialization;

namespace SYLELIN.OctEngine.Core
{
    /// <summary>
    /// Display settings of an image (brightness, contrast, gamma for the mono and color modes) and its physical size.
    /// Each change of brightness, contrast or gamma raises its event with the old and new value.
    /// </summary>
    [DataContract]
    public class ImageSettings
    {
        /// <summary>
        /// Field initializers give brightness 0, contrast and gamma 1 and sizes 0 mm; DataContract
        /// deserialization restores all of these fields from the stream instead.
        /// </summary>
        [DataMember] double _brightnessColorMode;
        [DataMember] double _brightnessMono;
        [DataMember] double _contrastColorMode = 1.0;
        [DataMember] double _contrastMono = 1.0;
        [DataMember] double _gamma = 1.0;
        [DataMember] double _widthMM, _heightMM, _depthMM;

        public event EventHandler<DataChangedEventArgs<double>> BrightnessColorChanged;
        public event EventHandler<DataChangedEventArgs<double>> BrightnessMonoChanged;
        public event EventHandler<DataChangedEventArgs<double>> ContrastColorChanged;
        public event EventHandler<DataChangedEventArgs<double>> ContrastMonoChanged;
        public event EventHandler<DataChangedEventArgs<double>> GammaChanged;

        public ImageSettings() { }

        /// <summary>Settings with the same contrast and brightness for the mono and color modes.</summary>
        public ImageSettings(double contrast, double brightness, double gamma, double depthMM, double widthMM, double heightMM)
        {
            // Fields are set directly, so no change events fire while constructing;
            // OctEngineParameters builds its defaults this way.
            _contrastMono = _contrastColorMode = contrast; _brightnessMono = _brightnessColorMode = brightness; _gamma = gamma;
            _depthMM = depthMM; _widthMM = widthMM; _heightMM = heightMM;
        }

        public ImageSettings(ImageSettings source)
        {
            // A null source leaves the field defaults: brightness 0, contrast and gamma 1, sizes
            // 0.
            if (source == null) return;
            // Reads through the source's virtual properties, so an override on the source decides
            // the copied value; the source's subscribers are not carried over.
            _brightnessColorMode = source.BrightnessColorMode; _brightnessMono = source.BrightnessMono;
            _contrastColorMode = source.ContrastColorMode; _contrastMono = source.ContrastMono; _gamma = source.Gamma;
            _widthMM = source.WidthMM; _heightMM = source.HeightMM; _depthMM = source.DepthMM;
        }

        public virtual double BrightnessColorMode
        {
            get { return _brightnessColorMode; }
            // Example: setting 0.5 when the value is 0 raises BrightnessColorChanged with old 0
            // and new 0.5; setting 0.5 again raises nothing.
            set { var old = _brightnessColorMode; _brightnessColorMode = value; if (old != value) OnBrightnessColorChanged(new DataChangedEventArgs<double>(old, value)); }
        }

        public virtual double BrightnessMono
        {
            get { return _brightnessMono; }
            set { var old = _brightnessMono; _brightnessMono = value; if (old != value) OnBrightnessMonoChanged(new DataChangedEventArgs<double>(old, value)); }
        }

        public virtual double ContrastColorMode
        {
            get { return _contrastColorMode; }
            set { var old = _contrastColorMode; _contrastColorMode = value; if (old != value) OnContrastColorChanged(new DataChangedEventArgs<double>(old, value)); }
        }

        public virtual double ContrastMono
        {
            get { return _contrastMono; }
            set { var old = _contrastMono; _contrastMono = value; if (old != value) OnContrastMonoChanged(new DataChangedEventArgs<double>(old, value)); }
        }

        /// <summary>Gamma must be positive.</summary>
        public virtual double Gamma
        {
            get { return _gamma; }
            set
            {
                // The check comes before any change, so a rejected value leaves gamma untouched
                // and notifies no one.
                if (value <= 0) throw new ArgumentOutOfRangeException("value", value, "Gamma must be greater than 0.");
                var old = _gamma; _gamma = value; if (old != value) OnGammaChanged(new DataChangedEventArgs<double>(old, value));
            }
        }

        public virtual double WidthMM { get { return _widthMM; } set { _widthMM = value; } }
        public virtual double HeightMM { get { return _heightMM; } set { _heightMM = value; } }
        public virtual double DepthMM { get { return _depthMM; } set { _depthMM = value; } }
        /// <summary>
        /// Math.Round gives the nearest whole micron: WidthMM 8.6 gives 8600 and 10.32 gives 10320,
        /// absorbing the small binary error of the product.
        /// </summary>
        public virtual int WidthMicrons { get { return (int)Math.Round(WidthMM * 1000); } }
        public virtual int HeightMicrons { get { return (int)Math.Round(HeightMM * 1000); } }
        public virtual int DepthMicrons { get { return (int)Math.Round(DepthMM * 1000); } }

        /// <summary>
        /// The delegate is copied to a local before the null test. That way, a handler removed on
        /// another thread between the test and the call cannot cause a NullReferenceException.
        /// </summary>
        protected virtual void OnBrightnessColorChanged(DataChangedEventArgs<double> e) { var h = BrightnessColorChanged; if (h != null) h(this, e); }
        protected virtual void OnBrightnessMonoChanged(DataChangedEventArgs<double> e) { var h = BrightnessMonoChanged; if (h != null) h(this, e); }
        protected virtual void OnContrastColorChanged(DataChangedEventArgs<double> e) { var h = ContrastColorChanged; if (h != null) h(this, e); }
        protected virtual void OnContrastMonoChanged(DataChangedEventArgs<double> e) { var h = ContrastMonoChanged; if (h != null) h(this, e); }
        protected virtual void OnGammaChanged(DataChangedEventArgs<double> e) { var h = GammaChanged; if (h != null) h(this, e); }
    }
}
