/*
 * Unit tests for the runtime's database helper units: BCD decimal arithmetic and conversion, SQL
 * timestamps with and without offsets, SQL text parsing in DBCommon and TParams, and the platform
 * buffer copies. Each test calls the static unit functions directly and checks exact strings,
 * numbers or thrown exception types. The constructor sets the shared SysUtils decimal separator,
 * and every textual expectation below depends on it.
 */
using System;
using DBPlatform;
using Elrevia.Delphi;
using Elrevia.Vcl;
using Elrevia.Vcl.Units;
using Xunit;

// The runtime's unit functions (FMTBcd, SqlTimSt, DBCommon, TParams.ParseSQL, DBPlatform).
public class RuntimeTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the separator is reset to "." before every
    /// test, even if another test changed it.
    /// </summary>
    public RuntimeTests() { SysUtils.DecimalSeparator = "."; }

    static TBcd B(string s) => FMTBcd.StrToBcd(s);
    static string S(TBcd b) => FMTBcd.BcdToStr(b);

    [Fact]
    public void Bcd_arithmetic_comparison_and_formatting_are_exact_decimals()
    {
        TBcd r = default(TBcd);
        // BCD keeps exact decimals, so 0.1 + 0.2 gives exactly 0.3 and not the binary double
        // 0.30000000000000004.
        FMTBcd.BcdAdd(B("0.1"), B("0.2"), ref r); Assert.Equal("0.3", S(r));
        FMTBcd.BcdSubtract(B("1"), B("1234567890123456789012345.5"), ref r); Assert.Equal("-1234567890123456789012344.5", S(r));
        FMTBcd.BcdMultiply(B("-1.5"), B("2.25"), ref r); Assert.Equal("-3.375", S(r));
        // Dividing 2 by 3 gives 63 fractional digits, with the last one rounded up to 7; the
        // operands here are passed as strings.
        FMTBcd.BcdDivide("2", "3", ref r); Assert.Equal("0." + new string('6', 62) + "7", S(r));
        FMTBcd.BcdDivide(B("10"), 4.0, ref r); Assert.Equal("2.5", S(r));
        Assert.Equal(-1, FMTBcd.BcdCompare(B("-2"), B("1.99")));
        // Trailing zeros don't change a comparison, so 1.50 equals 1.5.
        Assert.Equal(0, FMTBcd.BcdCompare(B("1.50"), B("1.5")));
        Assert.Equal("1,234.57", FMTBcd.FormatBcd("#,##0.00", B("1234.567")));
        // ffFixed with 1 digit rounds 1234.56 to 1234.6, and ffGeneral with zero precision keeps
        // every digit.
        Assert.Equal("1234.6", FMTBcd.BcdToStrF(B("1234.56"), TFloatFormat.ffFixed, 10, 1));
        Assert.Equal("1234.56", FMTBcd.BcdToStrF(B("1234.56"), TFloatFormat.ffGeneral, 0, 0));
        // The scale is the count of fractional digits, so -0.05 has scale 2.
        Assert.Equal(2, FMTBcd.BcdScale(B("-0.05")));
        Assert.True(FMTBcd.IsBcdNegative(B("-0.05")));
    }

    [Fact]
    public void Bcd_rounding_and_conversion_rules()
    {
        TBcd n = default(TBcd);
        // Normalizing to precision 10, scale 2 rounds the half away from zero on both signs: 2.345
        // becomes 2.35 and -2.345 becomes -2.35.
        Assert.True(FMTBcd.NormalizeBcd(B("2.345"), ref n, 10, 2));
        Assert.Equal("2.35", S(n));
        Assert.True(FMTBcd.NormalizeBcd(B("-2.345"), ref n, 10, 2));
        Assert.Equal("-2.35", S(n));
        Assert.Equal("2.5", FMTBcd.RoundAt("2.45", 1));
        // Passing true truncates 2.7 to 2, and false rounds it to 3.
        Assert.Equal(2, FMTBcd.BcdToInteger(B("2.7"), true));
        Assert.Equal(3, FMTBcd.BcdToInteger(B("2.7"), false));
        Assert.Equal(0.1, FMTBcd.BcdToDouble(FMTBcd.DoubleToBcd(0.1)));
        Currency c = default(Currency);
        // Currency holds four decimal places, so 1.23456 rounds to 1.2346.
        FMTBcd.BCDToCurr(B("1.23456"), ref c);
        Assert.Equal(1.2346, (double)c);
        TBcd bytes = FMTBcd.BcdFromBytes(FMTBcd.BcdToBytes(B("-987.65")));
        Assert.Equal("-987.65", S(bytes));
        // A value written with a comma separator reads back unchanged when the same settings are
        // passed to StrToBcd.
        var comma = new TFormatSettings { DecimalSeparator = "," };
        Assert.Equal("-987.65", S(FMTBcd.StrToBcd(FMTBcd.BcdToStr(bytes, comma), comma)));
    }

    [Fact]
    public void Bcd_errors_for_bad_text_overflow_and_zero_division()
    {
        // Both malformed text and an empty string throw, while TryStrToBcd reports failure with
        // false.
        Assert.Throws<EBcdException>(() => B("12x"));
        Assert.Throws<EBcdException>(() => B(""));
        TBcd t = default(TBcd);
        Assert.False(FMTBcd.TryStrToBcd("1.2.3", ref t));
        // A value of 65 integer digits is too long and raises the overflow exception with this
        // exact message.
        Assert.Equal("BCD overflow", Assert.Throws<EBcdOverflowException>(() => B(new string('9', 65))).Message);
        TBcd n = default(TBcd);
        // 123.4 needs three integer digits, but precision 4 with scale 2 leaves room for only two.
        Assert.Throws<EBcdOverflowException>(() => FMTBcd.NormalizeBcd(B("123.4"), ref n, 4, 2));
        Assert.Throws<EBcdOverflowException>(() => FMTBcd.VarFMTBcdCreate("1", 0, 0));
        // Division by zero raises the standard .NET exception, not a BCD exception.
        Assert.Throws<DivideByZeroException>(() => FMTBcd.BcdDivide(B("1"), B("0"), ref n));
    }

    [Fact]
    public void SqlTimeStamp_parses_converts_and_carries_offsets()
    {
        // The leap day parses, and the fractions field holds the milliseconds, here 250.
        TSQLTimeStamp ts = SqlTimSt.StrToSQLTimeStamp("2024-02-29 13:45:10.250");
        Assert.Equal((short)2024, ts.Year);
        Assert.Equal(250u, ts.Fractions);
        TDateTime dt = SqlTimSt.SQLTimeStampToDateTime(ts);
        Assert.Equal(45351.573035, (double)dt, 6);
        Assert.Equal("29.02.2024 13:45:10.250", SqlTimSt.SQLTimeStampToStr("dd.mm.yyyy hh:nn:ss.zzz", SqlTimSt.DateTimeToSQLTimeStamp(dt)));
        // 2024-02-29 was a Thursday, and the day count starts with Sunday as 1, which gives 5.
        Assert.Equal(5, SqlTimSt.SQLDayOfWeek(ts));
        TSQLTimeStampOffset o = SqlTimSt.StrToSQLTimeStampOffset("2024-02-29 13:45:10 -03:30");
        Assert.Equal((short)-3, o.TimeZoneHour);
        // An empty format string yields the same layout the string was parsed from, offset
        // included.
        Assert.Equal("2024-02-29 13:45:10 -03:30", SqlTimSt.SQLTimeStampOffsetToStr("", o));
        Assert.Equal(dt.ToDateTime().Date, SqlTimSt.SQLTimeStampOffsetToDateTime(o).ToDateTime().Date);
        TTimeZone tz = TTimeZone.GetTimeZone();
        // The conversion uses the machine's zone, so the expected value comes from
        // DateTime.ToUniversalTime and the test holds in any zone; UTCToLocal must restore the
        // original.
        TSQLTimeStamp utc = SqlTimSt.LocalToUTC(ref tz, ref ts);
        Assert.Equal(new DateTime(2024, 2, 29, 13, 45, 10, 250).ToUniversalTime(), ((TDateTime)utc).ToDateTime());
        Assert.Equal(ts, SqlTimSt.UTCToLocal(ref tz, ref utc));
    }

    [Fact]
    public void SqlTimeStamp_invalid_dates_raise()
    {
        // 2023 isn't a leap year, and hour 24 is out of range; the null timestamp on the next
        // check is accepted.
        Assert.Throws<EConvertError>(() => SqlTimSt.CheckSqlTimeStamp(new TSQLTimeStamp { Year = 2023, Month = 2, Day = 29 }));
        Assert.Throws<EConvertError>(() => SqlTimSt.CheckSqlTimeStamp(new TSQLTimeStamp { Year = 2023, Month = 1, Day = 1, Hour = 24 }));
        SqlTimSt.CheckSqlTimeStamp(SqlTimSt.NullSQLTimeStamp());
        Assert.Throws<EConvertError>(() => SqlTimSt.StrToSQLTimeStamp("not a date"));
        Assert.NotEqual(SqlTimSt.VarSQLTimeStamp(), SqlTimSt.VarSQLTimeStampOffset());
    }

    [Fact]
    public void DBCommon_reads_table_names_flags_and_order()
    {
        // The table name drops the alias, keeps the schema prefix, loses a trailing semicolon and
        // has its quotes removed.
        Assert.Equal("Orders", DBCommon.GetTableNameFromSQL("select a, b from Orders o where o.x = 1"));
        Assert.Equal("dbo.Orders", DBCommon.GetTableNameFromSQL("select * from dbo.Orders where a = 1"));
        Assert.Equal("Orders", DBCommon.GetTableNameFromSQL("select * from Orders;"));
        Assert.Equal("My Table", DBCommon.GetTableNameFromSQL("select * from \"My Table\""));
        Assert.Equal("ORDERS", DBCommon.GetTableNameFromSQLEx("select * from orders", IDENTIFIEROption.idMakeUpperCase));
        Assert.Equal("Orders", DBCommon.GetTableNameFromQuery("Orders"));
        Assert.False(DBCommon.IsMultiTableQuery("select * from A where x = 1"));
        Assert.True(DBCommon.IsMultiTableQuery("select * from A, B"));
        Assert.True(DBCommon.IsMultiTableQuery("select * from A a inner join B b on a.id = b.id"));
        Assert.True(DBCommon.SQLRequiresParams("select * from A where id = :id"));
        Assert.False(DBCommon.SQLRequiresParams("select * from A"));
        Assert.True(DBCommon.SQLRequiresParams("insert into A values (:x)"));
        TParams ps = new TParams();
        ps.CreateParam(TFieldType.ftInteger, "id", TParamType.ptInput);
        // The detail condition goes in before the ORDER BY clause, with the parameter name quoted
        // by the given character and replaced by "?".
        Assert.Equal("select * from A  where \"id\" = ? order by x", DBCommon.AddParamSQLForDetail(ps, "select * from A order by x", true, "\""));
        TFieldInfo fi = default(TFieldInfo);
        Assert.True(DBCommon.GetFieldInfo("DB.\"Order Lines\".Qty", ref fi));
        Assert.Equal("Order Lines", fi.TableName);
        Assert.Equal("Qty", fi.OriginalFieldName);
        TDataSet ds = Db11Tests.NewDataSet();
        // The ordinal 1 resolves to the dataset's first field, Qty, and only Price is listed as
        // descending.
        TIndexDef ix = DBCommon.GetIndexForOrderBy("select * from Orders order by Price desc, 1", ds);
        Assert.Equal("Price;Qty", ix.Fields);
        Assert.Equal("Price", ix.DescFields);
        Assert.Null(DBCommon.GetIndexForOrderBy("select * from Orders", ds));
    }

    [Fact]
    public void ParseSQL_replaces_named_params_and_creates_them()
    {
        TParams ps = new TParams();
        // Passing true creates one parameter for each name, in the order they occur.
        Assert.Equal("select * from T where a = ? and b = ?", ps.ParseSQL("select * from T where a = :a and b = :b", true));
        Assert.Equal(2, ps.Count);
        Assert.Equal("b", ps[1].Name);
        // A second parse replaces the earlier list; a quoted name may hold spaces, colons inside
        // string literals stay, and "::" becomes one literal colon.
        Assert.Equal("x = ? and t = '12:30' and c:int", ps.ParseSQL("x = :\"my p\" and t = '12:30' and c::int", true));
        Assert.Equal("my p", ps[0].Name);
        Assert.Equal(1, ps.Count);
        Assert.Equal("a=?", new TParams().ParseSQL("a=:id", false));
        // Assigning an integer value gives the parameter the data type ftInteger.
        ps.ParamByName("my p").Value = 5;
        Assert.Equal(TFieldType.ftInteger, ps[0].DataType);
        Assert.Equal("Parameter 'zz' was not found", Assert.Throws<EDatabaseError>(() => ps.ParamByName("zz")).Message);
    }

    [Fact]
    public void Params_read_the_legacy_data_stream_and_reject_newer_versions()
    {
        TMemoryStream s = new TMemoryStream();
        // This stream holds one bound integer parameter named id with the value 42, as the asserts
        // below read it.
        s.WriteBuffer(new byte[] { 2, 0, 1, 0, 0, 0, 2, 0, 0, 0, (byte)'i', (byte)'d', 1, (byte)TFieldType.ftInteger, 4, 0, 0, 0, 42, 0, 0, 0, 0, 1 }, 24);
        s.Position = 0;
        TParams ps = new TParams();
        ((IPersistentObject)ps).DefineProperties(new TReader(s, "Data"));
        Assert.Equal("id", ps[0].Name);
        Assert.Equal(42, ps[0].Value);
        Assert.True(ps[0].Bound);
        // A stream in a format that isn't accepted makes DefineProperties throw EDatabaseError.
        s = new TMemoryStream(new byte[] { 3, 0 });
        Assert.Throws<EDatabaseError>(() => ((IPersistentObject)new TParams()).DefineProperties(new TReader(s, "Data")));
    }

    [Fact]
    public void Platform_buffers_write_copy_and_read_back()
    {
        // A 40-byte record buffer is zeroed and then holds a BCD value, which reads back
        // unchanged.
        IntPtr rec = TPlatformRecordBuffer.CreateRecordBuffer(40);
        TPlatformRecordBuffer.FillChar(rec, 40, 0);
        TPlatformRecordBuffer.SetFMTBcd(rec, FMTBcd.StrToBcd("-12.75"));
        TBcd back = default(TBcd);
        TPlatformRecordBuffer.GetFMTBcd(rec, ref back);
        Assert.Equal("-12.75", FMTBcd.BcdToStr(back));
        byte[] raw = new byte[36];
        TPlatformRecordBuffer.Copy(rec, raw, 2, 34);
        Assert.Equal(0x82, raw[3]);
        TPlatformRecordBuffer.Free(rec);
        IntPtr val = TPlatformValueBuffer.CreateValueBuffer(4);
        byte[] four = new byte[4];
        // Int32ToBytes writes the low byte first, so the bytes that come back are 4, 3, 2, 1.
        TPlatformBytes.Int32ToBytes(0x01020304, four);
        TPlatformValueBuffer.Copy(four, 0, val, 4);
        byte[] read = new byte[4];
        TPlatformValueBuffer.Copy(val, read, 0, 4);
        TPlatformValueBuffer.Free(val);
        Assert.Equal(new byte[] { 4, 3, 2, 1 }, read);
    }
}
