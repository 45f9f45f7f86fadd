using System;

namespace SYLELIN.SDOCT.AppServices
{
    /// <summary>
    /// Converts display levels (0-255) between the monochrome and the colour palette: the colour
    /// palette shows the same tissue with its white level WhiteLevelOffset and its black level
    /// BlackLevelOffset lower. Each ColorToMonochrome call undoes its MonochromeToColor call
    /// (within the 0-255 range).
    /// </summary>
    public static class OCTColor
    {
        public const int WhiteLevelOffset = 40;
        public const int BlackLevelOffset = 20;

        public static int WhiteLevel_MonochromeToColor(int level)
        {
            return Clamp(level - WhiteLevelOffset);
        }

        public static int BlackLevel_MonochromeToColor(int level)
        {
            return Clamp(level - BlackLevelOffset);
        }

        public static int WhiteLevel_ColorToMonochrome(int level)
        {
            return Clamp(level + WhiteLevelOffset);
        }

        public static int BlackLevel_ColorToMonochrome(int level)
        {
            return Clamp(level + BlackLevelOffset);
        }

        private static int Clamp(int level)
        {
            return Math.Max(0, Math.Min(255, level));
        }
    }
}
