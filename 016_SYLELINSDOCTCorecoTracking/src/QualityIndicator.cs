/*
 * Draws a fixed-height bar of 11 cells inside a gray frame. Cells from the left up to the signal
 * strength are filled with a green, yellow or red brush, and the rest with WhiteSmoke. Setting
 * SignalStrengthValue picks the brush and repaints, and resizing forces the height back to 28.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace SYLELIN.SDOCT.CorecoTracking
{
	public class QualityIndicator : System.Windows.Forms.Control
	{

		private System.ComponentModel.Container components = null;
		private int _SignalStrengthValue = 0;
		private int _NumberOfCells = 11;
		private int _SpaceBetweenCells = 3;
		private int _SignalStrengthOKThreshold = 6;
		private int _SignalStrengthMarginalThreshold = 3;
		private System.Drawing.Brush _IndicatorBrush = Brushes.WhiteSmoke;


		public QualityIndicator(): base()
		{
			InitializeComponent();

		}


		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
		{
			int cellMarginLeftRotated = 5;
			int cellMarginTopRotated = 5;
			int WidthRotated = Width - (cellMarginLeftRotated * 2);
			int HeightRotated = Height - (cellMarginTopRotated * 2);


			// The width left after 12 gaps of 3 is split evenly; for example, Width 200 gives 190,
			// then (190 - 36) / 11 = 14 pixels per cell.
			int cellWidth = (WidthRotated - ((_NumberOfCells + 1) * _SpaceBetweenCells)) / _NumberOfCells;
			int cellHeight = HeightRotated - 10;

			int cellTopRotated = cellMarginTopRotated + 5;
			int xRotated = cellMarginLeftRotated + _SpaceBetweenCells;
			int x, y;

			for (y = 1; y <= _NumberOfCells; y++)
			{
				x = xRotated + (cellWidth * (y - 1));

				Rectangle rRotated = new Rectangle(x, cellTopRotated, cellWidth, cellHeight);

				if (y <= _SignalStrengthValue)
				{
					pe.Graphics.FillRectangle(_IndicatorBrush, rRotated);
				}
				else
				{
					pe.Graphics.FillRectangle(Brushes.WhiteSmoke, rRotated);
				}

				// Moving the base 3 pixels each pass puts the gap between neighbouring cells.
				xRotated += 3;
			}

			Rectangle r = new Rectangle(cellMarginLeftRotated, cellMarginTopRotated, WidthRotated, HeightRotated);
			pe.Graphics.DrawRectangle(new Pen(Brushes.Gray, 2), r);


			base.OnPaint(pe);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// With Height 28 and 5-pixel margins, HeightRotated is 18, so each cell is 8 pixels
			// tall.
			this.Height = 28;

			base.OnSizeChanged(e);
			Invalidate();
		}


		#region Properties

		public int SignalStrengthOKThreshold
		{
			set
			{
				_SignalStrengthOKThreshold = value;
			}
			get
			{
				return _SignalStrengthOKThreshold;
			}
		}

		public int SignalStrengthValue
		{
			get
			{
				return _SignalStrengthValue;
			}
			set
			{
				// Values above 10 are ignored and the old value stays. The stored value is one
				// more than given, so 0 to 10 lights 1 to 11 cells.
				if (value <= 10)
				{
					_SignalStrengthValue = value + 1;

					// For example, with default thresholds, value 5 stores 6 and is green, value 2
					// stores 3 and is yellow, and value 1 stores 2 and is red.
					if (_SignalStrengthValue >= this.SignalStrengthOKThreshold)
					{
						_IndicatorBrush = Brushes.LawnGreen;
					}
					else
					{
						if (_SignalStrengthValue >= _SignalStrengthMarginalThreshold)
						{
							_IndicatorBrush = Brushes.Yellow;
						}
						else
						{
							_IndicatorBrush = Brushes.Red;
						}
					}


					Invalidate();
				}
			}
		}
		#endregion
	}
}
