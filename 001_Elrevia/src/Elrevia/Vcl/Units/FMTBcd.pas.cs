using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Elrevia.Delphi;
using Elrevia.Vcl;
namespace Elrevia.Vcl.Units
{
    /// <summary>
/// Implements the storage and calculation routines for binary coded decimals.
/// </summary>
public sealed partial class FMTBcd
{
    public const byte MaxStringDigits = 100;
    public const short _NoDecimal = -255;
    public const byte _DefaultDecimals = 10;
    public const byte MaxFMTBcdFractionSize = 64;
    public const byte MaxFMTBcdDigits = 32;
    public const byte DefaultFMTBcdScale = 6;
    public const byte MaxBcdPrecision = 18;
    public const byte MaxBcdScale = 4;
    public const byte SizeOfFraction = 32;
    public const byte SizeOfTBCD = 34;
    internal static readonly Currency[] DValue;
    internal static int FVarType;
    static FMTBcd()
    {
        DValue = new Currency[]{(Currency)0, (Currency)0, (Currency)0, (Currency)0, (Currency)0, (Currency)0, (Currency)0, (Currency)0.0001, (Currency)0.001, (Currency)0.01, (Currency)0.1, (Currency)1, (Currency)10, (Currency)100, (Currency)1000, (Currency)10000, (Currency)100000, (Currency)1000000, (Currency)10000000, (Currency)100000000, (Currency)1000000000, (Currency)10000000000L, (Currency)100000000000L, (Currency)1000000000000L, (Currency)10000000000000L, (Currency)100000000000000L, (Currency)0, (Currency)0, (Currency)0, (Currency)0, (Currency)0};
        RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Delphi.Units.System).TypeHandle);
        RuntimeHelpers.RunClassConstructor(typeof(SysUtils).TypeHandle);
        RuntimeHelpers.RunClassConstructor(typeof(Variants).TypeHandle);
        RuntimeHelpers.RunClassConstructor(typeof(Classes).TypeHandle);
        RuntimeHelpers.RunClassConstructor(typeof(TypInfo).TypeHandle);
        RuntimeHelpers.RunClassConstructor(typeof(Math).TypeHandle);
        RuntimeHelpers.RunClassConstructor(typeof(DBConsts).TypeHandle);
        RegisterVariantType();
    }
    /// <summary>
/// Converts a System.Byte[] to TBcd.
/// </summary>
public static TBcd BcdFromBytes([In]byte[] AValue)
{
    TBcd p = default(TBcd);
    p.__Initialize__();
    p = TBcd.FromBytes(AValue);
    p.CloneDigits();
    return p;
}
    /// <summary>
/// Converts a TBcd to System.Byte[].
/// </summary>
public static byte[] BcdToBytes([In]TBcd Value)
{
    byte[] p = TBcd.ToBytes(Value);
    return p;
}
    internal static int CompareSignificantFractions([In]TBcd Bcd1, [In]TBcd Bcd2, ushort IntDigits)
{
    byte[] FracDigits1 = new byte[64], FracDigits2 = new byte[64];
    int Result = 0;
    int FracCount1 = Base_GetFractionSizeFrom(Bcd1, ref FracDigits1);
    int FracCount2 = Base_GetFractionSizeFrom(Bcd2, ref FracDigits2);
    int FNumFracDigits = Math.Min(FracCount1, FracCount2);
    for (int i = 0; i < FNumFracDigits; i++)
    {
        Result = FracDigits1[i] - FracDigits2[i];
        if (Result != 0)
            return Result > 0 ? 1 : -1;
    }
    for (int i = FNumFracDigits; i < FracCount1; i++)
    {
        if (FracDigits1[i] != 0)
        {
            Result = 1;
            break;
        }
    }
    for (int i = FNumFracDigits; i < FracCount2; i++)
    {
        if (FracDigits2[i] != 0)
        {
            Result = -1;
            break;
        }
    }
    return Result;
}
    /// <summary>
/// Creates a TBcd value from a string value.
/// </summary>
[return: Variant]
public static object VarFMTBcdCreate([In]string AValue, ushort Precision, ushort Scale)
{
    if (Precision == 0 || Precision  > 64 || Scale > Precision) 
        throw new EBcdOverflowException(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), "Elrevia.Vcl.DBConsts:SBcdOverflow"));
    object p = new TBcd(AValue, Precision, Scale);
    return p;
}
    /// <summary>
/// Creates a TBcd from double value.
/// </summary>
[return: Variant]
public static object VarFMTBcdCreate([In]double AValue, [DefaultParameterValue((ushort)18)]ushort Precision, [DefaultParameterValue((ushort)4)]ushort Scale)
{
    if (Precision == 0 || Precision  > 64 || Scale > Precision) 
        throw new EBcdOverflowException(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), "Elrevia.Vcl.DBConsts:SBcdOverflow"));
    object p = new TBcd(AValue, Precision, Scale);
    return p;
}
    /// <summary>
/// Creates a TBcd value from a variant value.
/// </summary>
[return: Variant]
public static object VarFMTBcdCreate([In][Variant]object AValue, [DefaultParameterValue((ushort)18)]ushort Precision, [DefaultParameterValue((ushort)4)]ushort Scale)
{
    if (Precision == 0 || Precision  > 64 || Scale > Precision) 
        throw new EBcdOverflowException(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), "Elrevia.Vcl.DBConsts:SBcdOverflow"));
    object p = new TBcd(AValue, Precision, Scale);
    return p;
}
    /// <summary>
/// Creates a TBcd.
/// </summary>
public static void VarFMTBcdCreate([Variant]ref object ADest, [In]TBcd ABcd)
{
    ADest = ABcd;
}
    /// <summary>
/// Creates a TBcd.
/// </summary>
[return: Variant]
public static object VarFMTBcdCreate()
{
    object p = null;
    VarFMTBcdCreate(ref p, TBcd.Empty());
    return p;
}
    /// <summary>
/// Creates a TBcd.
/// </summary>
[return: Variant]
public static object VarFMTBcdCreate([In]TBcd ABcd)
{
    object p = null;
    VarFMTBcdCreate(ref p, ABcd);
    return p;
}
    /// <summary>
/// Checks data type.
/// </summary>
public static bool VarIsFMTBcd([In][Variant]object AValue)
{
    bool p = AValue is TBcd;
    return p;
}
    /// <summary>
/// Returns the registered variant type code.
/// </summary>
public static int VarFMTBcd()
{
    int p = FVarType;
    return p;
}
    /// <summary>
/// Converts a string value to TBcd.
/// </summary>
public static TBcd StrToBcd([In]string AValue)
{
    TBcd p = default(TBcd);
    p.__Initialize__();
    p = TBcd.Parse(AValue, '\0');
    p.CloneDigits();
    return p;
}
    /// <summary>
/// Converts a string value to TBcd.
/// </summary>
public static TBcd StrToBcd([In]string AValue, TFormatSettings Format)
{
    Format.FillDefaults();
    TBcd p = default(TBcd);
    p.__Initialize__();
    p = TBcd.Parse(AValue, Format.DecimalSeparator[1 - 1]);
    p.CloneDigits();
    return p;
}
    /// <summary>
/// Converts a double value to TBcd.
/// </summary>
public static void DoubleToBcd([In]double AValue, ref TBcd Bcd)
{
    Bcd = (TBcd)AValue;
    Bcd.CloneDigits();
}
    /// <summary>
/// Converts a double value to TBcd.
/// </summary>
public static TBcd DoubleToBcd([In]double AValue)
{
    TBcd p = default(TBcd);
    p.__Initialize__();
    p = (TBcd)AValue;
    p.CloneDigits();
    return p;
}
    /// <summary>
/// Converts a Variant variable to a TBcd variable.
/// </summary>
public static TBcd VarToBcd([In][Variant]object AValue)
{
    TBcd p = default(TBcd);
    p.__Initialize__();
    p = TBcd.op_Implicit(AValue);
    p.CloneDigits();
    return p;
}
    /// <summary>
/// Converts an integer value to a TBcd.
/// </summary>
public static TBcd IntegerToBcd([In]int AValue)
{
    TBcd p = default(TBcd);
    p.__Initialize__();
    p = (TBcd)AValue;
    p.CloneDigits();
    return p;
}
    /// <summary>
/// Converts a TBcd to a double value.
/// </summary>
public static double BcdToDouble([In]TBcd Bcd)
{
    double p = (double)Bcd;
    return p;
}
    /// <summary>
/// Converts a TBcd value to an integer value.
/// </summary>
public static int BcdToInteger([In]TBcd Bcd, [DefaultParameterValue(false)]bool Truncate)
{
    int p;
    long i64 = TBcd.ToInt64(Bcd, Truncate);
    if ((ulong)(i64 + 2147483648L) > 4294967295u) throw (Exception)Elrevia.Delphi.Units.System.Raise_EAbstractError();
    p = (int)i64;
    return p;
}
    public static string RoundAt([In]string Value, short Position)
{
    string p = TBcd.RoundAt(Value, Position);
    return p;
}
    public static TBcd NullBcd()
{
    TBcd p = default(TBcd);
    p.__Initialize__();
    p = TBcd.Empty();
    p.CloneDigits();
    return p;
}
    public static bool TryStrToBcd([In]string AValue, ref TBcd Bcd)
{
    bool p = TBcd.TryParse(AValue, ref Bcd, '\0');
    return p;
}
    public static bool NormalizeBcd([In]TBcd InBcd, ref TBcd OutBcd, [In]ushort Prec, [In]ushort Scale)
{
    bool p;
    OutBcd = InBcd.Normalize(Prec, Scale);
    OutBcd.CloneDigits();
    p = true;
    return p;
}
    /// <summary>
/// Compares two TBcd values.
/// </summary>
public static int BcdCompare([In]TBcd bcd1, [In]TBcd bcd2)
{
    int p = TBcd.Compare(bcd1, bcd2);
    return p;
}
    public static void BcdSubtract([In]TBcd bcdIn1, [In]TBcd bcdIn2, ref TBcd bcdOut)
{
    bcdOut = bcdIn1-bcdIn2;
    bcdOut.CloneDigits();
}
    public static void BcdMultiply(string StringIn1, string StringIn2, ref TBcd bcdOut)
{
    bcdOut = TBcd.StringMultiply(StringIn1, StringIn2);
    bcdOut.CloneDigits();
}
    public static void BcdMultiply([In]TBcd bcdIn1, [In]TBcd bcdIn2, ref TBcd bcdOut)
{
    bcdOut = bcdIn1*bcdIn2;
    bcdOut.CloneDigits();
}
    public static void BcdMultiply([In]TBcd bcdIn, [In]double DoubleIn, ref TBcd bcdOut)
{
    bcdOut = bcdIn*DoubleIn;
    bcdOut.CloneDigits();
}
    public static void BcdMultiply([In]TBcd bcdIn, [In]string StringIn, ref TBcd bcdOut)
{
    bcdOut = bcdIn*StringIn;
    bcdOut.CloneDigits();
}
    public static void BcdDivide(string Dividend, string Divisor, ref TBcd bcdOut)
{
    bcdOut = TBcd.StringDivide(Dividend, Divisor);
    bcdOut.CloneDigits();
}
    /// <summary>
/// Divides one BCD value by another.
/// </summary>
public static void BcdDivide([In]TBcd Dividend, [In]TBcd Divisor, ref TBcd bcdOut)
{
    bcdOut = Dividend/Divisor;
    bcdOut.CloneDigits();
}
    public static void BcdDivide([In]TBcd Dividend, [In]double Divisor, ref TBcd bcdOut)
{
    bcdOut = Dividend/Divisor;
    bcdOut.CloneDigits();
}
    public static void BcdDivide([In]TBcd Dividend, [In]string Divisor, ref TBcd bcdOut)
{
    bcdOut = Dividend/Divisor;
    bcdOut.CloneDigits();
}
    public static void BcdAdd([In]TBcd bcdIn1, [In]TBcd bcdIn2, ref TBcd bcdOut)
{
    bcdOut = bcdIn1+bcdIn2;
    bcdOut.CloneDigits();
}
    /// <summary>
/// Converts a Binary-Coded Decimal (BCD) value to a string.
/// </summary>
public static string BcdToStr([In]TBcd Bcd)
{
    string p = Bcd.ToString();
    return p;
}
    /// <summary>
/// Converts a Binary-Coded Decimal (BCD) value to a string.
/// </summary>
public static string BcdToStr([In]TBcd Bcd, TFormatSettings Format)
{
    Format.FillDefaults();
    string p = Bcd.ToString().Replace(SysUtils.DecimalSeparator, Format.DecimalSeparator);
    return p;
}
    /// <summary>
/// Returns the precision of a Binary-Coded Decimal (BCD) value.
/// </summary>
public static ushort BcdPrecision([In]TBcd Bcd)
{
    ushort p = Bcd.SignificantDigits();
    return p;
}
    /// <summary>
/// Returns the scale of a Binary-Coded Decimal (BCD) value.
/// </summary>
public static ushort BcdScale([In]TBcd Bcd)
{
    ushort p = Bcd.Scale();
    return p;
}
    /// <summary>
/// Determines whether a Binary-Coded Decimal (BCD) value is negative.
/// </summary>
public static bool IsBcdNegative([In]TBcd Bcd)
{
    bool p = Bcd.IsNegative();
    return p;
}
    public static bool CurrToBCD([In]Currency Curr, ref TBcd BCD, [DefaultParameterValue(32)]int Precision, [DefaultParameterValue(4)]int Decimals)
{
    bool p;
    BCD = new TBcd(Curr, Precision, Decimals);
    BCD.CloneDigits();
    p = true;
    return p;
}
    public static bool BCDToCurr([In]TBcd BCD, ref Currency Curr)
{
    Curr = (Currency)BCD;
    bool p = true;
    return p;
}
    public static string BcdToStrF([In]TBcd Bcd, TFloatFormat Format, [In]int Precision, [In]int Digits)
{
    string p = Bcd.ToString(Format, Precision, Digits);
    return p;
}
    public static string FormatBcd([In]string Format, TBcd Bcd)
{
    Bcd.CloneDigits();
    string p = Bcd.Format(Format);
    return p;
}
    public static void RegisterVariantType()
{
    FVarType = Variants.RegisterCustomVariantType(typeof(TBcd));
}
}
}
