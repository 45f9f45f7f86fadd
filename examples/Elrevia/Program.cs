// Runs the jobs of the Delphi database runtime (001 Elrevia) on a small in-memory dataset.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using DBPlatform;
using Elrevia.Delphi;
using Elrevia.Vcl;
using Elrevia.Vcl.Units;

/// <summary>The smallest dataset a caller writes: the records are rows of values in a list.</summary>
class TMemDataSet : TDataSet
{
    /// <summary>
    /// Each record is an array of field values, and the record index is the list index.
    /// </summary>
    private readonly List<object[]> FRows = new List<object[]>();
    public TMemDataSet(Component AOwner) : base(AOwner) { }
    /// <summary>
    /// GetDataSource returns this field, which the circular-link test below sets.
    /// </summary>
    public TDataSource MasterSource;
    public override TDataSource GetDataSource() => MasterSource;
    protected override int GetRecordCount() => FRows.Count;
    protected override object[] GetRecord(int Index) => FRows[Index];
    protected override void SetRecord(int Index, object[] Values)
    {
        // An index equal to the count appends a new record and any other index replaces one, so an
        // index past the end throws from the list indexer.
        if (Index == FRows.Count) FRows.Add(Values); else FRows[Index] = Values;
    }
}

static class Program
{
    /// <summary>
    /// Runs the action and prints either "no error" or the exception type and message, so the demo
    /// carries on after expected failures.
    /// </summary>
    static void Try(string what, Action a)
    {
        try { a(); Console.WriteLine(what + ": no error"); }
        catch (Exception e) { Console.WriteLine(what + ": " + e.GetType().Name + ": " + e.Message); }
    }

    static int Main()
    {
        // FMTBcd
        TBcd a = FMTBcd.StrToBcd("12345678901234567890.125"), b = FMTBcd.StrToBcd("-0.5"), r = default(TBcd);
        // Each operation writes its result into r by reference, and r is reused by the next one.
        FMTBcd.BcdAdd(a, b, ref r); Console.WriteLine("add      " + FMTBcd.BcdToStr(r));
        FMTBcd.BcdSubtract(a, b, ref r); Console.WriteLine("subtract " + FMTBcd.BcdToStr(r));
        FMTBcd.BcdMultiply(a, b, ref r); Console.WriteLine("multiply " + FMTBcd.BcdToStr(r));
        FMTBcd.BcdDivide("1", "3", ref r); Console.WriteLine("1/3      " + FMTBcd.BcdToStr(r));
        Console.WriteLine("compare  " + FMTBcd.BcdCompare(a, b) + " format " + FMTBcd.FormatBcd("#,##0.00", a) + " strf " + FMTBcd.BcdToStrF(a, TFloatFormat.ffFixed, 30, 1));
        Try("StrToBcd('12x')", () => FMTBcd.StrToBcd("12x"));
        // A 70-digit string is passed so Try shows whether StrToBcd accepts that many digits.
        Try("70-digit number", () => FMTBcd.StrToBcd(new string('9', 70)));

        // SqlTimSt
        TSQLTimeStamp ts = SqlTimSt.StrToSQLTimeStamp("2024-02-29 13:45:10.250");
        TDateTime dt = SqlTimSt.SQLTimeStampToDateTime(ts);
        Console.WriteLine("timestamp " + SqlTimSt.SQLTimeStampToStr("yyyy-mm-dd hh:nn:ss.zzz", SqlTimSt.DateTimeToSQLTimeStamp(dt)) + " day " + SqlTimSt.SQLDayOfWeek(ts));
        Console.WriteLine("offset    " + SqlTimSt.StrToSQLTimeStampOffset("2024-02-29 13:45:10 +02:00").ToString(""));
        TTimeZone tz = TTimeZone.GetTimeZone();
        // LocalToUTC and UTCToLocal take the time zone and timestamp by reference, and converting
        // back shows whether the round trip returns the local value.
        TSQLTimeStamp utc = SqlTimSt.LocalToUTC(ref tz, ref ts);
        Console.WriteLine("UTC       " + utc.ToString("") + " back " + SqlTimSt.UTCToLocal(ref tz, ref utc).ToString(""));
        // The timestamp's year has no February 29, so Try prints the validation result.
        Try("2023-02-29", () => SqlTimSt.CheckSqlTimeStamp(new TSQLTimeStamp { Year = 2023, Month = 2, Day = 29 }));

        // DBCommon SQL utilities, TParams.ParseSQL
        string sql = "select a, b from Orders o where o.Cust = :cust and o.Day > :day order by b desc, a";
        Console.WriteLine("table " + DBCommon.GetTableNameFromSQL(sql) + " multi " + DBCommon.IsMultiTableQuery(sql) + "/" + DBCommon.IsMultiTableQuery("select * from A, B")
            + " params " + DBCommon.SQLRequiresParams(sql));
        TParams ps = new TParams();
        Console.WriteLine("parsed " + ps.ParseSQL(sql, true) + " -> " + ps.Count + " params: " + ps[0].Name + ", " + ps[1].Name);
        Console.WriteLine("detail " + DBCommon.AddParamSQLForDetail(ps, "select * from Lines", true, "\""));

        // DBPlatform buffers
        IntPtr buf = TPlatformRecordBuffer.CreateRecordBuffer(34);
        TPlatformRecordBuffer.SetFMTBcd(buf, a);
        TBcd back = default(TBcd);
        TPlatformRecordBuffer.GetFMTBcd(buf, ref back);
        byte[] copy = new byte[34];
        TPlatformRecordBuffer.Copy(buf, copy, 0, 34);
        TPlatformRecordBuffer.Free(buf);
        Console.WriteLine("buffer " + FMTBcd.BcdToStr(back) + " bytes[0] " + copy[0]);

        // A dataset with fields
        TMemDataSet ds = new TMemDataSet(null) { Name = "Orders" };
        // Each field is created with ds as owner and then also attached through DataSet.
        TSmallintField qty = new TSmallintField(ds) { FieldName = "Qty", Required = true }; qty.DataSet = ds;
        TFMTBCDField price = new TFMTBCDField(ds) { FieldName = "Price", Precision = 10 }; price.DataSet = ds;
        price.MaxValue = "9999.99"; price.MinValue = "0";
        TBlobField note = new TBlobField(ds) { FieldName = "Note" }; note.DataSet = ds;
        TDataSetField lines = new TDataSetField(ds) { FieldName = "Lines" }; lines.DataSet = ds;
        TDataSource src = new TDataSource(null);
        src.OnStateChange += s => Console.WriteLine("  OnStateChange -> " + ((TDataSource)s).State);
        src.OnDataChange += (s, f) => Console.WriteLine("  OnDataChange " + (f == null ? "(record)" : f.FieldName));
        // The data link and handlers are attached before src.DataSet is set and the dataset
        // opened, so opening, appending and posting all print through them.
        TDetailDataLink link = new TDetailDataLink { DataSource = src };
        src.DataSet = ds;
        ds.Open();
        ds.Append();
        qty.AsInteger = 12;
        price.AsString = "19.5";
        note.AsString = "first order";
        ds.Post();
        Console.WriteLine("record: Qty " + qty.AsString + " " + qty.AsFloat + " Price " + price.AsBCD + " " + price.DisplayText + " Note " + note.AsString + " link active " + link.Active);
        ds.Edit();
        Console.WriteLine("link editing " + link.Editing);
        qty.Text = "-7"; price.Value = FMTBcd.StrToBcd("1234.567");
        // Each Try assigns a value outside the field's type, range or conversion, and prints
        // whether the field rejects it.
        Try("Qty = 40000", () => qty.AsInteger = 40000);
        Try("Qty = 'abc'", () => qty.AsString = "abc");
        Try("Price = 10000", () => price.AsString = "10000");
        Try("Qty AsSQLTimeStamp", () => qty.AsSQLTimeStamp = ts);
        ds.Post();
        Console.WriteLine("Qty " + qty.Value + " Price " + price.AsFloat);
        ds.Append();
        // Qty is Required and left empty on the new record, and Cancel then discards the append.
        Try("post without Qty", () => ds.Post());
        ds.Cancel();
        ds.MasterSource = new TDataSource(null) { DataSet = new TMemDataSet(null) };
        // ds's master source points at another dataset, and pointing that source at ds itself
        // would form a loop.
        Try("circular link", () => ds.MasterSource.DataSet = ds);

        string file = Path.Combine(Path.GetTempPath(), "elrevia-blob.bin");
        File.WriteAllBytes(file, new byte[] { 1, 2, 3, 250 });
        // Loading and saving the blob checks that the four bytes written to the temp file come
        // back out.
        ds.Edit(); note.LoadFromFile(file); ds.Post();
        note.SaveToFile(file + ".out");
        Console.WriteLine("blob " + note.BlobSize + " bytes, round trip " + (File.ReadAllBytes(file + ".out").Length == 4));

        byte[] map = new byte[52];
        for (int i = 0; i < map.Length; i++) map[i] = (byte)i;
        // The filter combines or, in, not, is null and arithmetic, and the DataSize of the parsed
        // result is printed; an incomplete expression follows to show the parse error.
        TExprParser p = new TExprParser(ds, "(Qty > 5 or Qty in (1, 2)) and not Note is null and Price * 2 < 5000", 0, TParserOptions.poExtSyntax, "", null, map);
        Console.WriteLine("filter " + p.DataSize + " bytes");
        Try("filter 'Qty >'", () => new TExprParser(ds, "Qty >", 0, TParserOptions.poExtSyntax, "", null, map));

        // The Lines dataset field exposes a nested dataset whose DataSetField refers back to it.
        TDataSet nested = lines.NestedDataSet;
        Console.WriteLine("nested " + nested.GetType().Name + " of " + nested.DataSetField.FieldName);
        ds.Close();
        return 0;
    }
}
