using System;
using System.Drawing;
using System.Windows.Forms;

namespace SYLELIN.Utility
{
	/// <summary>
	/// Captures a form as a bitmap and compares it pixel by pixel with a baseline bitmap file.
	/// </summary>
	public class ScreenCompare
	{
		private Color colorMask = Color.Red;
		private bool invertMask;

		/// <summary>
		/// The color used to highlight the differing (or, when inverted, the equal) pixels.
		/// </summary>
		public Color ColorMask
		{
			get { return colorMask; }
			set { colorMask = value; }
		}

		/// <summary>
		/// Highlight the equal areas instead of the differences.
		/// </summary>
		public bool InvertMask
		{
			get { return invertMask; }
			set { invertMask = value; }
		}

		/// <summary>
		/// The highlighted result of the last comparison.
		/// </summary>
		public Bitmap DifferenceBitmap { get; private set; }

		public Bitmap BitMapFromForm(Form form)
		{
			Bitmap bitmap = new Bitmap(form.Width, form.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
				graphics.CopyFromScreen(form.Location, Point.Empty, form.Size);
			return bitmap;
		}

		public bool CompareBitmaps(Form form, string baselinePath)
		{
			using (Bitmap screen = BitMapFromForm(form))
			using (Bitmap baseline = new Bitmap(baselinePath))
			{
				bool equal = screen.Size == baseline.Size;
				Bitmap result = new Bitmap(screen);
				int width = Math.Min(screen.Width, baseline.Width);
				int height = Math.Min(screen.Height, baseline.Height);
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						bool same = screen.GetPixel(x, y).ToArgb() == baseline.GetPixel(x, y).ToArgb();
						equal &= same;
						if (same == invertMask)
							result.SetPixel(x, y, colorMask);
					}
				}
				DifferenceBitmap = result;
				return equal;
			}
		}
	}
}
