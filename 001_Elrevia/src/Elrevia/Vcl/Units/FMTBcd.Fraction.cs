namespace Elrevia.Vcl.Units
{
    using Elrevia.Vcl;

    public sealed partial class FMTBcd
    {
        /// <summary>Puts the digits after the decimal point of Bcd into Digits (one per byte); returns how many there are.</summary>
        internal static int Base_GetFractionSizeFrom(TBcd Bcd, ref byte[] Digits)
        {
            int places = Bcd.Scale();
            string s = System.Numerics.BigInteger.Abs(Bcd.Mantissa).ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(places, '0');
            string frac = s.Substring(s.Length - places);
            if (Digits == null || Digits.Length < places) Digits = new byte[places];
            for (int i = 0; i < places; i++) Digits[i] = (byte)(frac[i] - '0');
            return places;
        }
    }
}
