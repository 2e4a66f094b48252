namespace MiriLia.NsModules.ResourceDictionaries;

/// <summary>A row of a table of a series: its instant and one cell per band.</summary>
public class NsTablePlot
{
    public DateTime TimeStamp { get; set; }
    public List<TablePlotCell> Values { get; set; } = new();
}

/// <summary>A cell of a series table: the value(s) shown in it.</summary>
public class TablePlotCell
{
    public List<double> CellValue { get; set; } = new();
}
