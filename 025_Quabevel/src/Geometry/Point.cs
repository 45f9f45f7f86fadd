namespace Quabevel.Geometry
{
    /// <summary>
    /// A position in sensor pixels.
    /// </summary>
    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x; Y = y;
        }

        public override string ToString() { return string.Format("({0},{1})", X, Y); }
    }
}
