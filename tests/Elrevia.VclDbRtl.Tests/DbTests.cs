/*
 * Tests a Delphi-style data-access layer with xUnit: fields, datasets, data sources and the filter
 * expression parser. Every case runs on TMemDataSet, an in-memory dataset that stores each record
 * as an object array. Most tests build the same four-field "Orders" dataset through NewDataSet,
 * often opened with one posted row by OpenWithRow. They then move it through Edit, Append, Post
 * and Cancel and check field values, display text and the exact text of the errors raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Elrevia.Delphi;
using Elrevia.Vcl;
using Elrevia.Vcl.Units;
using Xunit;

/// <summary>The smallest in-memory dataset: rows of values in a list.</summary>
class TMemDataSet : TDataSet
{
    /// <summary>
    /// The base class reaches these rows through the overrides below, with the record index equal
    /// to the list index.
    /// </summary>
    private readonly List<object[]> FRows = new List<object[]>();
    public TMemDataSet(Component AOwner) : base(AOwner) { }
    public TDataSource MasterSource;
    /// <summary>
    /// Returning MasterSource lets a test make this dataset a detail of a data source, which the
    /// circular-link test depends on.
    /// </summary>
    public override TDataSource GetDataSource() => MasterSource;
    protected override int GetRecordCount() => FRows.Count;
    protected override object[] GetRecord(int Index) => FRows[Index];
    /// <summary>
    /// An index one past the last row appends, so posting an appended record grows the list. Any
    /// smaller index overwrites that row.
    /// </summary>
    protected override void SetRecord(int Index, object[] Values) { if (Index == FRows.Count) FRows.Add(Values); else FRows[Index] = Values; }
}

// Fields, data sources and filter expressions on a dataset.
public class Db11Tests
{
    [Fact]
    public void Field_class_description_is_the_text_of_a_field_without_own_text()
    {
        // Neither field sets display text of its own, so each is expected to show its class
        // description in parentheses.
        TMemDataSet ds = NewDataSet();
        TObjectField obj = new TObjectField(ds) { FieldName = "Obj" };
        obj.DataSet = ds;
        ds.Open();
        Assert.Equal("(Object)", obj.DisplayText);
        Assert.Equal("(Blob)", ds.FieldByName("Note").DisplayText);
    }

    [Fact]
    public void Lookup_field_reads_the_result_of_the_matching_lookup_record()
    {
        TMemDataSet codes = new TMemDataSet(null);
        new TSmallintField(codes) { FieldName = "Id" }.DataSet = codes;
        new TIntegerField(codes) { FieldName = "Code" }.DataSet = codes;
        codes.Open();
        codes.Append(); codes.FieldByName("Id").AsInteger = 3; codes.FieldByName("Code").AsInteger = 300; codes.Post();
        TMemDataSet ds = NewDataSet();
        // Qty of the current record is matched against codes.Id and Code of the matching row is
        // read. Qty 3 finds the row with Id 3 and gives 300. Qty 4 finds no row, so the field is
        // null.
        TIntegerField code = new TIntegerField(ds) { FieldName = "QtyCode", FieldKind = TFieldKind.fkLookup, KeyFields = "Qty", LookupDataSet = codes, LookupKeyFields = "Id", LookupResultField = "Code" };
        code.DataSet = ds;
        ds.Open();
        ds.Append(); ds.FieldByName("Qty").AsInteger = 3; ds.Post();
        Assert.Equal(300, code.AsInteger);
        ds.Edit(); ds.FieldByName("Qty").AsInteger = 4; ds.Post();
        Assert.True(code.IsNull);
        // The dataset is closed first, so the error under test is the one for making the field
        // look up in its own dataset.
        Assert.Contains("circular", Assert.Throws<EDatabaseError>(() => { ds.Close(); code.LookupDataSet = ds; }).Message.ToLower());
    }

    internal static TMemDataSet NewDataSet()
    {
        // Qty is a required smallint, Price a BCD field of precision 30 and Size 10, Note a blob
        // and Lines a nested dataset. The tests look these up by name and cast them to these
        // classes.
        TMemDataSet ds = new TMemDataSet(null) { Name = "Orders" };
        new TSmallintField(ds) { FieldName = "Qty", Required = true }.DataSet = ds;
        new TFMTBCDField(ds) { FieldName = "Price", Precision = 30, Size = 10 }.DataSet = ds;
        new TBlobField(ds) { FieldName = "Note" }.DataSet = ds;
        new TDataSetField(ds) { FieldName = "Lines" }.DataSet = ds;
        return ds;
    }

    static TMemDataSet OpenWithRow(int qty, string price)
    {
        // The price goes in as text, so it is parsed with the decimal separator set in the
        // constructor.
        TMemDataSet ds = NewDataSet();
        ds.Open();
        ds.Append();
        ds.FieldByName("Qty").AsInteger = qty;
        ds.FieldByName("Price").AsString = price;
        ds.Post();
        return ds;
    }

    static readonly byte[] Map = new byte[52];

    /// <summary>
    /// xUnit creates a new instance for each test, so this runs before every test and makes strings
    /// such as "19.5" parse with a point.
    /// </summary>
    public Db11Tests() { SysUtils.DecimalSeparator = "."; }

    [Fact]
    public void Fields_read_and_write_the_record()
    {
        TMemDataSet ds = OpenWithRow(12, "19.5");
        TField qty = ds.FieldByName("Qty"), price = ds.FieldByName("Price");
        Assert.Equal("12", qty.AsString);
        Assert.Equal(12.0, qty.AsFloat);
        Assert.Equal(12, qty.Value);
        Assert.Equal("19.5", price.DisplayText);
        // Reading 19.5 as an integer is expected to give 20, so the conversion rounds rather than
        // truncates.
        Assert.Equal(20, price.AsInteger);
        ds.Edit();
        qty.Text = "-7";
        price.AsBCD = FMTBcd.StrToBcd("0.125");
        // 0.125 written as BCD, read back as a float, doubled and written again must store exactly
        // 0.25.
        price.AsFloat = price.AsFloat * 2;
        qty.Value = 30;
        ds.Post();
        Assert.Equal(30, qty.AsInteger);
        Assert.Equal("0.25", FMTBcd.BcdToStr(price.AsBCD));
        Assert.False(price.IsNull);
        ds.Edit();
        price.Clear();
        ds.Post();
        Assert.True(price.IsNull);
        Assert.Equal("", price.Text);
        ds.Edit();
        // A string is converted to the field's type, and DBNull.Value clears the field. Cancel
        // then drops these edits.
        qty.AssignValue("5");
        Assert.Equal(5, qty.AsInteger);
        qty.AssignValue(DBNull.Value);
        Assert.True(qty.IsNull);
        ds.Cancel();
    }

    [Fact]
    public void Field_errors_range_text_type_and_required()
    {
        TMemDataSet ds = OpenWithRow(1, "1");
        TField qty = ds.FieldByName("Qty");
        ds.Edit();
        // Substring(8) strips "Orders: ", so this range error is expected without the dataset
        // name, while the required-field error below must carry it.
        Assert.Equal("Orders: 40000 is not a valid value for field 'Qty': the range is -32768 to 32767".Substring(8),
            Assert.Throws<EDatabaseError>(() => qty.AsInteger = 40000).Message);
        Assert.Contains("'abc' is not a valid integer", Assert.Throws<EDatabaseError>(() => qty.AsString = "abc").Message);
        Assert.Throws<EBcdException>(() => ds.FieldByName("Price").AsString = "1,2,3");
        Assert.Contains("cannot be read or written as SQLTimeStamp", Assert.Throws<EDatabaseError>(() => qty.AsSQLTimeStamp = default(TSQLTimeStamp)).Message);
        Assert.Contains("value given to field 'Qty' is not valid", Assert.Throws<EDatabaseError>(() => qty.Value = "x").Message);
        ds.Cancel();
        ds.Append();
        // Posting without the required Qty fails and leaves the record in insert state, where it
        // can still be completed or cancelled.
        Assert.Equal("Orders: Field 'Qty' needs a value", Assert.Throws<EDatabaseError>(() => ds.Post()).Message);
        Assert.Equal(TDataSetState.dsInsert, ds.State);
        ds.Cancel();
        // After Cancel, writing a field without Edit or Append is refused.
        Assert.Throws<EDatabaseError>(() => qty.AsInteger = 2);
        Assert.Throws<EDatabaseError>(() => new TSmallintField(null) { FieldName = "Qty" }.DataSet = ds);
    }

    [Fact]
    public void FMTBCD_and_Smallint_fields_keep_precision_and_range()
    {
        // -32768 is the smallest smallint. The price has 20 integer and 9 fraction digits, 29 in
        // all, within precision 30.
        TMemDataSet ds = OpenWithRow(-32768, "12345678901234567890.123456789");
        TFMTBCDField price = (TFMTBCDField)ds.FieldByName("Price");
        TSmallintField qty = (TSmallintField)ds.FieldByName("Qty");
        Assert.Equal("12345678901234567890.123456789", price.AsString);
        Assert.Equal(-32768, qty.AsInteger);
        // These limits narrow the range further than the field types do. 101 exceeds the price
        // maximum of 100 and 11 exceeds the quantity maximum of 10, while 10 and 99.995 are
        // accepted.
        price.MinValue = "0";
        price.MaxValue = "100";
        qty.MinValue = 1;
        qty.MaxValue = 10;
        ds.Edit();
        Assert.Equal("101 is not a valid value for field 'Price': it must be at most 100 and at least 0",
            Assert.Throws<EDatabaseError>(() => price.AsString = "101").Message);
        Assert.Throws<EDatabaseError>(() => qty.AsInteger = 11);
        qty.AsInteger = 10;
        price.AsString = "99.995";
        ds.Post();
        Assert.Equal("99.995", price.DisplayText);
        price.DisplayFormat = "0.00";
        // Unformatted, the stored 99.995 is shown as is; the format "0.00" rounds it to two
        // places, giving 100.00.
        Assert.Equal("100.00", price.DisplayText);
        Assert.Throws<EDatabaseError>(() => price.Size = 65);
    }

    [Fact]
    public void Blob_field_round_trips_files_and_streams()
    {
        TMemDataSet ds = OpenWithRow(1, "1");
        TBlobField note = (TBlobField)ds.FieldByName("Note");
        string file = Path.GetTempFileName();
        // The bytes 0, 1, 2, 255 must come back unchanged through LoadFromFile, Post and
        // SaveToFile to a second file.
        File.WriteAllBytes(file, new byte[] { 0, 1, 2, 255 });
        ds.Edit();
        note.LoadFromFile(file);
        ds.Post();
        note.SaveToFile(file + ".out");
        Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(file + ".out"));
        TMemoryStream ms = new TMemoryStream(new byte[] { 9, 8 });
        ds.Edit();
        note.LoadFromStream(ms);
        ds.Post();
        TMemoryStream outs = new TMemoryStream();
        note.SaveToStream(outs);
        Assert.Equal(new byte[] { 9, 8 }, outs.ToArray());
        // Loading the two-byte stream replaces the earlier four bytes rather than adding to them,
        // so BlobSize is 2.
        Assert.Equal(2, note.BlobSize);
        ds.Edit();
        note.Clear();
        ds.Post();
        Assert.True(note.IsNull);
        File.Delete(file);
        File.Delete(file + ".out");
    }

    [Fact]
    public void DataSource_notifies_links_and_handlers_and_refuses_circular_links()
    {
        TMemDataSet ds = NewDataSet();
        TDataSource src = new TDataSource(null);
        List<string> log = new List<string>();
        // Each state change logs the state name, and each data change logs "data " followed by the
        // field name, which is empty when no field is passed.
        TNotifyEvent state = s => log.Add(src.State.ToString());
        src.OnStateChange += state;
        src.OnDataChange += (s, f) => log.Add("data " + (f?.FieldName ?? ""));
        TDetailDataLink link = new TDetailDataLink { DataSource = src };
        src.DataSet = ds;
        Assert.False(link.Active);
        ds.Open();
        Assert.True(link.Active);
        ds.Append();
        Assert.True(link.Editing);
        ds.FieldByName("Qty").AsInteger = 3;
        ds.Post();
        Assert.False(link.Editing);
        // Open gives dsBrowse and two data changes, Append gives dsInsert and one, setting Qty
        // gives "data Qty", and Post gives dsBrowse and a last data change.
        Assert.Equal(new[] { "dsBrowse", "data ", "data ", "dsInsert", "data ", "data Qty", "dsBrowse", "data " }, log);
        // With this handler detached, disabling the source cannot add a dsInactive entry to the
        // log.
        src.OnStateChange -= state;
        src.Enabled = false;
        Assert.False(link.Active);
        Assert.DoesNotContain("dsInactive", log);
        TMemDataSet detail = new TMemDataSet(null) { MasterSource = src };
        // detail takes its master from src, so making detail the dataset of src would close a
        // loop.
        Assert.Equal("Circular data links are not allowed", Assert.Throws<EDatabaseError>(() => src.DataSet = detail).Message);
    }

    /// <summary>
    /// Filtering is case-insensitive, and extended syntax is on unless other options are passed; 0
    /// turns all options off.
    /// </summary>
    static TExprParser Parse(TDataSet ds, string text, TParserOptions o = TParserOptions.poExtSyntax) =>
        new TExprParser(ds, text, TFilterOptions.foCaseInsensitive, o, "", null, Map);

    [Fact]
    public void ExprParser_compiles_filters_to_filter_data()
    {
        TMemDataSet ds = OpenWithRow(1, "1");
        // Grouping, or, in-lists, not, is null, arithmetic, comparison and like all sit under one
        // top-level and.
        TExprParser p = Parse(ds, "(Qty > 5 or Qty in (1, 2)) and not [Note] is null and Price * 2 - 1 < 5000 and Note like 'a%'");
        byte[] data = p.FilterData;
        Assert.Equal(p.DataSize, data.Length);
        // The header words read here must be 2, the total length and 10. The word at byte 8, less
        // 12, locates the root node, which must be the binary AND joining the top level.
        Assert.Equal(2, BitConverter.ToUInt16(data, 0));
        Assert.Equal(data.Length, BitConverter.ToUInt16(data, 2));
        Assert.Equal(10, BitConverter.ToUInt16(data, 6));
        Assert.Contains("Price\0", System.Text.Encoding.UTF8.GetString(data));
        int root = BitConverter.ToUInt16(data, 8) - 12;
        Assert.Equal((int)NODEClass.nodeBINARY, BitConverter.ToInt32(data, root));
        Assert.Equal((int)TCANOperator.coAND, BitConverter.ToInt32(data, root + 4));
        Assert.True(Parse(ds, "Qty is not null").DataSize > 10);
    }

    [Fact]
    public void ExprParser_raises_on_malformed_text()
    {
        TMemDataSet ds = OpenWithRow(1, "1");
        Assert.Equal("An expression was expected, but nothing was found", Assert.Throws<EDatabaseError>(() => Parse(ds, "Qty >")).Message);
        Assert.Equal("')' was expected, but nothing was found", Assert.Throws<EDatabaseError>(() => Parse(ds, "(Qty > 1")).Message);
        Assert.Contains("IN list", Assert.Throws<EDatabaseError>(() => Parse(ds, "Qty in ()")).Message);
        // Without poExtSyntax, arithmetic such as Qty + 1 is rejected.
        Assert.Contains("Arithmetic", Assert.Throws<EDatabaseError>(() => Parse(ds, "Qty + 1 > 2", 0)).Message);
        Assert.Contains("'Nope' was not found", Assert.Throws<EDatabaseError>(() => Parse(ds, "Nope = 1")).Message);
        Assert.Contains("invalid character: '#'", Assert.Throws<EDatabaseError>(() => Parse(ds, "Qty # 1")).Message);
        Assert.Contains("not closed", Assert.Throws<EDatabaseError>(() => Parse(ds, "Note = 'abc")).Message);
        // A bare field name is not a condition, and an extra token after a complete comparison is
        // an error.
        Assert.Contains("not formed correctly", Assert.Throws<EDatabaseError>(() => Parse(ds, "Qty")).Message);
        Assert.Contains("ends in the wrong place", Assert.Throws<EDatabaseError>(() => Parse(ds, "Qty = 1 2")).Message);
    }

    [Fact]
    public void DataSetField_exposes_and_copies_a_nested_dataset()
    {
        TMemDataSet ds = OpenWithRow(1, "1");
        TDataSetField lines = (TDataSetField)ds.FieldByName("Lines");
        // The nested dataset exists before any field is added to it and is expected to be of the
        // parent's class.
        TDataSet nested = lines.NestedDataSet;
        Assert.IsType<TMemDataSet>(nested);
        Assert.Equal("(DataSet)", lines.DisplayText);
        Assert.Same(lines, nested.DataSetField);
        Assert.True(ds.NestedDataSets.IndexOf(nested) >= 0);
        new TIntegerField(nested) { FieldName = "Item" }.DataSet = nested;
        Assert.Same(nested.FieldByName("Item"), lines.Fields[0]);
        nested.Open();
        nested.Append();
        nested.FieldByName("Item").AsInteger = 7;
        nested.Post();
        TMemDataSet other = OpenWithRow(2, "2");
        TDataSetField otherLines = (TDataSetField)other.FieldByName("Lines");
        new TIntegerField(otherLines.NestedDataSet) { FieldName = "Item" }.DataSet = otherLines.NestedDataSet;
        otherLines.NestedDataSet.Open();
        // Assign copies the nested records of lines into otherLines, which had none, leaving
        // exactly the one row with Item 7.
        otherLines.Assign(lines);
        otherLines.NestedDataSet.First();
        Assert.Equal(7, otherLines.NestedDataSet.FieldByName("Item").AsInteger);
        Assert.Equal(1, otherLines.NestedDataSet.RecordCount);
    }
}
