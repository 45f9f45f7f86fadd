namespace Quabevel.Geometry
{
    /// <summary>
    /// A rectangle in sensor pixels: origin X, Y and size Width x Height (used for ROIs).
    /// </summary>
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x; Y = y; Width = width; Height = height;
        }

        public Size Size { get { return new Size(Width, Height); } }

        public override string ToString() { return string.Format("({0},{1}) {2}x{3}", X, Y, Width, Height); }
    }
}
