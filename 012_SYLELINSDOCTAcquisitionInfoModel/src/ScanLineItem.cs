using System.Collections;

namespace SYLELIN.SDOCT.Acquisition.InfoModel
{
    /// <summary>
    /// One scan line of a pattern, in mm relative to the scan centre: its length, its vertical
    /// offset and its rotation in degrees.
    /// </summary>
    public class ScanLineItem
    {
        public ScanLineItem(float length, float offsetY, float rotation)
        {
            Length = length;
            OffsetY = offsetY;
            Rotation = rotation;
        }

        public float Length { get; private set; }
        public float OffsetY { get; private set; }
        public float Rotation { get; private set; }
    }

    public class ScanLineItemList : CollectionBase
    {
        public ScanLineItem this[int index]
        {
            get { return ((ScanLineItem)(List[index])); }
        }

        public int Add(ScanLineItem val)
        {
            return List.Add(val);
        }
    }
}
