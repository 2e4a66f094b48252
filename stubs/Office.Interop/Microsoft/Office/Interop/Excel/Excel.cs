// Stand-in for Excel's Microsoft.Office.Interop.Excel (Application, Workbooks, Workbook, Worksheet, Range): Excel is a
// host program; the stand-in opens an .xlsx workbook, reads the cell values of its first sheet, and copies them to the
// stand-in's clipboard as a table that Word's Selection.PasteExcelTable pastes.
using System.IO.Compression;
using System.Xml.Linq;
using Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Interop.Excel;

public class Application
{
    public Application()
    {
        Workbooks = new Workbooks();
    }

    public Workbooks Workbooks { get; }
    public bool DisplayAlerts { get; set; }

    public void Quit() => Workbooks.List.Clear();
}

public class Workbooks
{
    internal List<Workbook> List { get; } = new();

    /// <summary>
    /// In this stub UpdateLinks and ReadOnly are ignored and only .xlsx files can be read. Excel
    /// honours both arguments and opens other formats too.
    /// </summary>
    public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null)
    {
        var workbook = new Workbook(this, Worksheet.Read(Filename));
        List.Add(workbook);
        return workbook;
    }
}

public class Workbook
{
    readonly Workbooks _workbooks;

    internal Workbook(Workbooks workbooks, Worksheet sheet)
    {
        _workbooks = workbooks;
        ActiveSheet = sheet;
    }

    public object ActiveSheet { get; }

    /// <summary>
    /// SaveChanges and Filename are ignored, so nothing is ever saved. Excel saves the workbook
    /// when asked to.
    /// </summary>
    public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null) => _workbooks.List.Remove(this);
}

public class Worksheet
{
    internal SortedDictionary<(int Row, int Column), string> Cells { get; } = new();
    internal object ColumnWidth { get; set; }

    public Range Rows => new(this);
    public Range Columns => new(this);

    /// <summary>The first worksheet of an .xlsx file (shared, inline and plain cell values).</summary>
    internal static Worksheet Read(string file)
    {
        XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        using var zip = ZipFile.OpenRead(file);
        XDocument Xml(ZipArchiveEntry e)
        {
            using var stream = e.Open();
            return XDocument.Load(stream);
        }
        var sharedEntry = zip.GetEntry("xl/sharedStrings.xml");
        var shared = sharedEntry == null ? new List<string>()
            : Xml(sharedEntry).Descendants(ns + "si").Select(si => string.Concat(si.Descendants(ns + "t").Select(t => t.Value))).ToList();
        // The sheet taken is the worksheet part with the shortest path, then the first by name
        // (sheet2.xml before sheet10.xml). This is not the active sheet that Excel reports.
        var sheetEntry = zip.Entries
            .Where(e => e.FullName.StartsWith("xl/worksheets/") && e.FullName.EndsWith(".xml"))
            .OrderBy(e => e.FullName.Length).ThenBy(e => e.FullName).First();
        var sheet = new Worksheet();
        foreach (var c in Xml(sheetEntry).Descendants(ns + "c"))
        {
            string reference = (string)c.Attribute("r");
            string letters = new(reference.TakeWhile(char.IsLetter).ToArray());
            int column = letters.Aggregate(0, (n, l) => n * 26 + char.ToUpperInvariant(l) - 'A' + 1);
            int row = int.Parse(reference[letters.Length..]);
            // Values are the raw stored text, so a date gives its serial number. Excel shows the
            // formatted value instead.
            string value = (string)c.Attribute("t") switch
            {
                "s" => shared[int.Parse(c.Element(ns + "v").Value)],
                "inlineStr" => string.Concat(c.Descendants(ns + "t").Select(t => t.Value)),
                _ => c.Element(ns + "v")?.Value ?? ""
            };
            sheet.Cells[(row, column)] = value;
        }
        return sheet;
    }
}

public class Range
{
    readonly Worksheet _sheet;

    internal Range(Worksheet sheet)
    {
        _sheet = sheet;
    }

    public object ColumnWidth
    {
        get => _sheet.ColumnWidth;
        set => _sheet.ColumnWidth = value;
    }

    /// <summary>Copies the sheet's used cells (row 1 to the last row, column 1 to the last column) as a table.</summary>
    public void Copy()
    {
        var clip = new Story(null);
        int rows = _sheet.Cells.Keys.Select(k => k.Row).DefaultIfEmpty(0).Max();
        int columns = _sheet.Cells.Keys.Select(k => k.Column).DefaultIfEmpty(0).Max();
        var table = new List<List<Word.Range>>();
        for (int r = 1; r <= rows; r++)
        {
            var row = new List<Word.Range>();
            for (int c = 1; c <= columns; c++)
            {
                int start = clip.Text.Length;
                clip.Text.Append(_sheet.Cells.GetValueOrDefault((r, c), ""));
                row.Add(new Word.Range(clip, start, clip.Text.Length));
                clip.Text.Append(Story.CellEnd);
            }
            clip.Text.Append(Story.Paragraph);
            table.Add(row);
        }
        if (rows > 0 && columns > 0) clip.Tables.Add(new Table(table));
        Clipboard.Content = clip;
    }
}
