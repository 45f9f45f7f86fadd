namespace Quabevel.Geometry
{
    /// <summary>
    /// A frame or region size in pixels.
    /// </summary>
    public struct Size
    {
        public int Width;
        public int Height;

        public Size(int width, int height)
        {
            Width = width; Height = height;
        }

        public override string ToString() { return string.Format("{0}x{1}", Width, Height); }
    }
}
