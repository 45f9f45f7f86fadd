/*
 * Data contract carrying three doubles. There is no parameterless constructor, and none is needed:
 * DataContractSerializer creates instances without calling a constructor.
 */
using System.Runtime.Serialization;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContractAttribute]
    public class TupleDoubleData
    {
        public TupleDoubleData(double valueX, double valueY, double valueZ)
        {
            ValueX = valueX;
            ValueY = valueY;
            ValueZ = valueZ;
        }

        [DataMemberAttribute]
        public double ValueX { get; set; }
		
        [DataMemberAttribute]
        public double ValueY { get; set; }

        [DataMemberAttribute]
        public double ValueZ { get; set; }
    }
}
