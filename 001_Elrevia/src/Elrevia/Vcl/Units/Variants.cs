/*
 * Implements the Variants unit on plain .NET objects. VarType maps each runtime type to a variant
 * code, VarToStr turns values into text with the current DecimalSeparator, and VarArrayCreate
 * builds object arrays. Types with no case of their own get codes from RegisterCustomVariantType,
 * kept in a dictionary that VarType reads, both under the same lock. VariantHelper wraps an object
 * and converts it to int, double, float, bool, string, Currency or TDateTime through one Convert
 * routine that turns conversion failures into EVariantError.
 */
namespace Elrevia.Vcl.Units
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Elrevia.Delphi;
    using Elrevia.Vcl;

    /// <summary>
    /// The Variants unit over plain objects: Unassigned is null, Null is DBNull, arrays are object[], and
    /// the custom types (TBcd, TSQLTimeStamp...) get codes when their units register them.
    /// </summary>
    public sealed class Variants
    {
        public const int varEmpty = 0, varNull = 1, varSmallint = 2, varInteger = 3, varSingle = 4, varDouble = 5,
            varCurrency = 6, varDate = 7, varOleStr = 8, varBoolean = 11, varVariant = 12, varDecimal = 14,
            varShortInt = 16, varByte = 17, varWord = 18, varLongWord = 19, varInt64 = 20, varUInt64 = 21, varArray = 0x2000;

        /// <summary>
        /// Maps a registered type to its code; every access locks the dictionary itself.
        /// </summary>
        private static readonly Dictionary<Type, int> CustomTypes = new Dictionary<Type, int>();

        public static object Null() => DBNull.Value;
        public static object Unassigned() => null;
        public static bool VarIsNull(object V) => V is DBNull;
        public static bool VarIsArray(object V) => V is Array;

        public static string VarToStr(object V)
        {
            if (V == null || V is DBNull) return "";
            if (V is double || V is float)
                return Convert.ToDouble(V).ToString("G15", CultureInfo.InvariantCulture).Replace(".", SysUtils.DecimalSeparator);
            return Convert.ToString(V, CultureInfo.InvariantCulture);
        }

        public static int VarType(object V)
        {
            switch (V)
            {
                case null: return varEmpty;
                case DBNull _: return varNull;
                case short _: return varSmallint;
                case int _: return varInteger;
                case float _: return varSingle;
                case double _: return varDouble;
                case Currency _: return varCurrency;
                case TDateTime _: case DateTime _: return varDate;
                case string _: return varOleStr;
                case bool _: return varBoolean;
                case decimal _: return varDecimal;
                case sbyte _: return varShortInt;
                case byte _: return varByte;
                case ushort _: return varWord;
                case uint _: return varLongWord;
                case long _: return varInt64;
                case ulong _: return varUInt64;
                // byte[] is tested before the general Array case so it reports varArray | varByte.
                case byte[] _: return varArray | varByte;
                case Array _: return varArray | varVariant;
            }
            lock (CustomTypes)
                return CustomTypes.TryGetValue(V.GetType(), out int code) ? code : varVariant;
        }

        /// <summary>A one-dimensional array over Bounds[0]..Bounds[1]; element access is 0-based.</summary>
        public static object VarArrayCreate(int[] Bounds, int VarType) => new object[Bounds[1] - Bounds[0] + 1];

        /// <summary>Gives a type the next free custom variant code (from 0x10F, as Delphi numbers them).</summary>
        public static int RegisterCustomVariantType(Type T)
        {
            lock (CustomTypes)
            {
                if (!CustomTypes.TryGetValue(T, out int code))
                    CustomTypes[T] = code = 0x10F + CustomTypes.Count;
                return code;
            }
        }
    }
}

namespace Elrevia.Vcl
{
    using System;
    using System.Globalization;
    using Elrevia.Delphi;
    using Elrevia.Vcl.Units;

    /// <summary>Conversions of variants to and from plain values; a failed conversion raises EVariantError.</summary>
    public struct VariantHelper
    {
        private object FValue;

        /// <summary>
        /// These are static methods named op_Implicit, not operators: the first wraps an object,
        /// the others return the value as an object.
        /// </summary>
        public static VariantHelper op_Implicit(object Value) => new VariantHelper { FValue = Value };
        public static object op_Implicit(string Value) => Value;
        public static object op_Implicit(sbyte Value) => Value;
        public static object op_Implicit(byte[] Value) => Value;

        public static implicit operator int(VariantHelper V) => (int)Convert(V.FValue, typeof(int));
        public static implicit operator double(VariantHelper V) => (double)Convert(V.FValue, typeof(double));
        public static implicit operator float(VariantHelper V) => (float)Convert(V.FValue, typeof(float));
        public static implicit operator bool(VariantHelper V) => (bool)Convert(V.FValue, typeof(bool));
        public static implicit operator string(VariantHelper V) => Variants.VarToStr(V.FValue);
        /// <summary>
        /// A Currency is returned as it is; anything else goes through double.
        /// </summary>
        public static implicit operator Currency(VariantHelper V) => V.FValue is Currency c ? c : (Currency)(double)Convert(V.FValue, typeof(double));
        public static implicit operator TDateTime(VariantHelper V) =>
            V.FValue is TDateTime d ? d : V.FValue is TSQLTimeStamp ts ? (TDateTime)ts : V.FValue is DateTime dt ? TDateTime.FromDateTime(dt) : (TDateTime)(double)Convert(V.FValue, typeof(double));

        /// <summary>
        /// Indices has one entry per array dimension.
        /// </summary>
        public static object get_Items(object V, int[] Indices) => ((Array)V).GetValue(Indices);
        public static void set_Items(object V, int[] Indices, object Value) => ((Array)V).SetValue(Value, Indices);

        private static object Convert(object V, Type T)
        {
            try
            {
                // Unassigned converts to zero of the target type, such as 0 or false; only Null
                // raises.
                if (V == null) return System.Convert.ChangeType(0, T);
                if (V is DBNull) throw new InvalidCastException();
                // TBcd, Currency and TDateTime become double first so the steps below handle one
                // numeric type.
                if (V is TBcd b) V = (double)b;
                else if (V is Currency c) V = (double)c;
                else if (V is TDateTime d) V = (double)d;
                if (V is string s)
                {
                    if (T == typeof(bool))
                        return SysUtils.SameText(s, "True") || (!SysUtils.SameText(s, "False") && double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture) != 0);
                    // The local separator is swapped for '.' before the invariant parse, so '1,5'
                    // reads as 1.5 where ',' is the separator.
                    V = double.Parse(s.Replace(SysUtils.DecimalSeparator, "."), NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                if ((T == typeof(int)) && V is double dv)
                    return checked((int)System.Math.Round(dv, MidpointRounding.ToEven));
                return System.Convert.ChangeType(V, T, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                // Only format, cast and overflow failures become EVariantError; other exceptions
                // pass through.
                throw new EVariantError(string.Format("Could not convert variant of type ({0}) into type ({1})", V == null ? "Empty" : V.GetType().Name, T.Name));
            }
        }
    }
}
