// Stand-in for Word's Table, Tables, Rows, Row, Cells, Cell. A table lives in the text: each cell's text ends with a
// cell mark ('\a'), each row with a paragraph mark; a cell's Range is its text without the mark.
using System.Collections;

namespace Microsoft.Office.Interop.Word;

public class Table
{
    internal Table(List<List<Range>> rows)
    {
        Rows_ = rows;
    }

    internal List<List<Range>> Rows_ { get; }
    internal Story Story => Rows_[0][0].Story;
    internal int Start => Rows_[0][0].Start;
    internal int End => Rows_[^1][^1].End + 2;

    public Rows Rows => new(this);

    public Range Range => new(Story, Start, End);

    /// <summary>Writes a table of rows x columns empty cells in place of range.</summary>
    internal static Table Create(Range range, int rows, int columns)
    {
        var story = range.Story;
        range.Text = string.Concat(Enumerable.Repeat(new string(Story.CellEnd, columns) + Story.Paragraph, rows));
        int at = range.Start;
        var cells = new List<List<Range>>();
        for (int r = 0; r < rows; r++, at++)
        {
            var row = new List<Range>();
            for (int c = 0; c < columns; c++, at++) row.Add(new Range(story, at, at));
            cells.Add(row);
        }
        var table = new Table(cells);
        story.Tables.Add(table);
        return table;
    }
}

public class Tables : IEnumerable<Table>
{
    readonly Story _story;
    readonly Range _scope;

    internal Tables(Story story, Range scope)
    {
        _story = story;
        _scope = scope;
    }

    List<Table> List() => _story.Tables
        .Where(t => _scope == null || (t.Start < Math.Max(_scope.End, _scope.Start + 1) && _scope.Start < t.End))
        .OrderBy(t => t.Start).ToList();

    public int Count => List().Count;

    public Table this[int Index] => List()[Index - 1];

    public Table Add(Range Range, int NumRows, int NumColumns, object DefaultTableBehavior = null, object AutoFitBehavior = null) =>
        Table.Create(Range, NumRows, NumColumns);

    public IEnumerator<Table> GetEnumerator() => List().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Rows
{
    readonly Table _table;

    internal Rows(Table table)
    {
        _table = table;
    }

    public int Count => _table.Rows_.Count;

    public Row this[int Index] => new(_table, _table.Rows_[Index - 1]);

    /// <summary>Adds a row like the last one at the end of the table.</summary>
    public Row Add(object BeforeRow = null)
    {
        var story = _table.Story;
        int at = _table.End;
        int columns = _table.Rows_[^1].Count;
        story.Replace(at, at, new string(Story.CellEnd, columns) + Story.Paragraph, null, pushAll: true);
        var row = Enumerable.Range(at, columns).Select(p => new Range(story, p, p)).ToList();
        _table.Rows_.Add(row);
        return new Row(_table, row);
    }
}

public class Row
{
    internal Row(Table table, List<Range> cells)
    {
        Cells = new Cells(table, cells);
    }

    public Cells Cells { get; }
}

public class Cells
{
    readonly Table _table;
    readonly List<Range> _cells;

    internal Cells(Table table, List<Range> cells)
    {
        _table = table;
        _cells = cells;
    }

    public int Count => _cells.Count;

    public Cell this[int Index] => new(_cells, _cells[Index - 1]);
}

public class Cell
{
    readonly List<Range> _row;

    internal Cell(List<Range> row, Range range)
    {
        _row = row;
        Range = range;
    }

    public Range Range { get; }

    /// <summary>Joins this cell and MergeTo (same row, side by side) into the first of the two; their texts become paragraphs of it.</summary>
    public void Merge(Cell MergeTo)
    {
        var first = _row.IndexOf(Range) < _row.IndexOf(MergeTo.Range) ? this : MergeTo;
        var second = first == this ? MergeTo : this;
        string text = string.Join(Story.Paragraph, new[] { first.Range.Text, second.Range.Text }.Where(t => t.Length > 0));
        var both = new Range(Range.Story, first.Range.Start, second.Range.End);
        both.Text = text;
        first.Range.SetSpan(both.Start, both.End);
        _row.Remove(second.Range);
    }
}
