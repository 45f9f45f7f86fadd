/*
 * Round status indicator that paints a filled circle whose colour follows a TrafficLightState
 * value. Assigning State repaints at once, and any resize forces the height to match the width, so
 * the circle keeps an even margin on every side.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Sylelin.Networking.Gateway.Controls
{
    public class TrafficLight : UserControl
    {
        private TrafficLightState _state;
        /// <summary>
        /// Static, so all instances share it, and every constructor replaces it with a new 1-pixel
        /// black pen.
        /// </summary>
        private static Pen _blackPen;

        private IContainer components;

        #region Construction

        public TrafficLight()
        {
            InitializeComponent();

            // prevents a blue outline around the control on application open
            this.TabStop = false;

            _blackPen = new Pen(Color.Black, 1);
        }

        #endregion  // Construction

        #region Properties

        public TrafficLightState State
        {
            get
            {
                return _state;
            }

            set
            {
                _state = value;
                // Refresh repaints synchronously instead of waiting for the next paint cycle.
                this.Refresh();
            }
        }

        #endregion  // Properties

        #region UserControl Overrides

        protected override void OnPaint(PaintEventArgs e)
        {
            Brush trafficLightColor = null;

            int height = this.Height;
            // The margin is one eighth of the height, with integer division. The designer size is
            // squared to 126, which gives a buffer of 15 and a diameter of 96, so the circle spans
            // 15 to 111 and leaves 15 pixels on the far side too.
            int buffer = height / 8;
            int trafficLightDiameter = height - (buffer * 2);

            switch (_state)
            {
                case TrafficLightState.Off:
                    trafficLightColor = Brushes.Gray;
                    break;

                case TrafficLightState.Wait:
                    trafficLightColor = Brushes.Yellow;
                    break;

                case TrafficLightState.Go:
                    trafficLightColor = Brushes.Lime;
                    break;

                case TrafficLightState.Stop:
                    trafficLightColor = Brushes.Red;
                    break;
            }

            e.Graphics.FillEllipse(
                trafficLightColor,
                buffer,
                buffer,
                trafficLightDiameter,
                trafficLightDiameter);

            // Drawn after the fill so the outline sits on top of it.
            e.Graphics.DrawEllipse(
                _blackPen,
                buffer,
                buffer,
                trafficLightDiameter,
                trafficLightDiameter);

            base.OnPaint(e);
        }

        /// <summary>
        /// Setting Height raises SizeChanged again, but on that second pass the height already
        /// equals the width, so nothing changes and the handler does not loop.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            // The traffic light is round, so the height should always be equal to the width
            this.Height = this.Width;
            base.OnSizeChanged(e);
        }

        #endregion  // UserControl Overrides

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // TrafficLight
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "TrafficLight";
            this.Size = new Size(126, 119);
            this.ResumeLayout(false);
        }
    }
}
