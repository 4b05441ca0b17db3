/*
 * Loads a tab-separated table into TConfigList<ItemRow>, whose ConfigRowAutoParse base fills the
 * row's public fields from the table's columns. It checks typed parsing, lookup by id and
 * TConfigList.LinkInfo reaching each row. It also checks that bad cells and missing columns read
 * as empty, and that a table saved with CSV loads back.
 */
using System.Collections.Generic;
using System.IO;
using ALVELIA;
using Xunit;

public class ConfigTableTests : HostTest
{
	public class ItemRow : ConfigRowAutoParse
	{
		public int count;
		public uint price;
		public string label;
		public float weight;
		public bool flag;
		public long big;
		public StringList tags;
		public StringVariable pos;
		public ConfigMaterialList cost;
		public KeyValueList attrs;
		public List<int> ints;
		public List<float> floats;
		/// <summary>
		/// Filled from the "platform" column, as the assertions show.
		/// </summary>
		public EPlatform _platform;
		public string note;
		public bool linked;

		/// <summary>
		/// Marks that TConfigList.LinkInfo reached this row.
		/// </summary>
		public override void LinkInfo() => linked = true;
	}

	/// <summary>
	/// Row 1 fills every column and row 2 has bad or empty cells. Row 3 has too few cells and
	/// yields no row, and the comment and blank lines give no rows either.
	/// </summary>
	private const string Table =
		"id\tcount\tprice\tlabel\tweight\tflag\tbig\ttags\tpos\tcost\tattrs\tints\tfloats\tplatform\tlinked\n" +
		"# a comment\n" +
		"\n" +
		"1\t5\t7\t\"a\\nb\"\t1.5\ttrue\t9000000000\tx|y;z\t1,2.5,0\t1001-2|1002=5\tatk=-10;def-5\t1|2;3\t0.5|1\tios\t0\r\n" +
		"2\tbad\t\t\t\t0\t\t\t\t1001-x;7=1\t\t4|x\t\tnowhere\t0\n" +
		"3\ttoo short\n";

	[Fact]
	public void TableRowsParseIntoTypedFieldsAndAreFoundById()
	{
		var list = new TConfigList<ItemRow>();
		list.LoadContent("items", Table);
		list.LinkInfo();

		Assert.Equal(2, list.values.Count);
		ItemRow row = list.Find(1);
		// The quoted label's "\n" escape reads as a real newline, and 9000000000 fits only the
		// long field.
		Assert.Equal((5, 7u, "a\nb", 1.5f, true, 9000000000L), (row.count, row.price, row.label, row.weight, row.flag, row.big));
		Assert.Equal(new[] { "x", "y", "z" }, row.tags.variables.ConvertAll(v => v.strValue));
		// "1,2.5,0" reads as a vector, so y is 2.5.
		Assert.Equal(2.5f, row.pos.vectorValue.y);
		// Cost pairs accept both "-" and "=", giving (1001,2) and (1002,5). Attrs do too, so
		// "def-5" is 5 and "atk=-10" is -10.
		Assert.Equal(new List<(int, int)> { (1001, 2), (1002, 5) }, row.cost.values);
		Assert.Equal(5, row.attrs.GetValue("def").intValue);
		Assert.Equal(-10, row.attrs.GetValue("atk").intValue);
		Assert.Equal(new List<int> { 1, 2, 3 }, row.ints);
		Assert.Equal(new List<float> { 0.5f, 1f }, row.floats);
		Assert.Equal(EPlatform.ios, row._platform);
		Assert.True(row.linked);
		Assert.Null(list.Find(3));
	}

	[Fact]
	public void BadCellsAndMissingColumnsReadAsEmpty()
	{
		var list = new TConfigList<ItemRow>();
		list.LoadContent("items", Table);
		ItemRow row = list.Find(2);

		// The "note" column is missing: it reads empty instead of the first column's value.
		Assert.Equal("", row.note);
		Assert.Contains(errors, e => e.Contains("GetRowValueFailed:note"));
		Assert.Equal(0, row.count);
		Assert.False(row.flag);
		// In "1001-x;7=1" the pair with a bad count is dropped and only (7,1) is kept; likewise
		// "4|x" keeps just 4.
		Assert.Equal(new List<(int, int)> { (7, 1) }, row.cost.values);
		Assert.Equal(new List<int> { 4 }, row.ints);
		// An unknown platform falls back to EPlatform.all and logs an error.
		Assert.Equal(EPlatform.all, row._platform);
		Assert.Contains(errors, e => e.Contains("EPlatform parse failed:nowhere"));
	}

	[Fact]
	public void SavedTableLoadsBackAndWrongRowsAreDropped()
	{
		var csv = new CSV();
		csv.PushHead("id", "label");
		csv.PushData("4", "saved");
		// A row shorter than the head logs "CSV PushData not equal" and does not load back,
		// leaving one row.
		csv.PushData("5");
		string path = Path.Combine(temp, "saved.txt");
		csv.Save(path);

		var list = new TConfigList<ItemRow>();
		list.LoadContent(path, File.ReadAllText(path));
		Assert.Single(list.values);
		Assert.Equal("saved", list.Find(4).label);
		Assert.Contains("CSV PushData not equal", errors);
	}
}
