using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace MiriLia.NsModules.View;
/// <summary>
/// Logica di interazione per LdenControl.xaml
/// </summary>
public partial class LdenControl : UserControl
{
  private BaseLogged _log = new BaseLogged();
  public LdenControl()
  {
    InitializeComponent();
  }

  /// <summary>
  /// Hands the export method to the view model on every DataContext change, so LdenVM can request
  /// the table without holding a reference to the grid.
  /// </summary>
  private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (this.DataContext is LdenVM ldenVm)
    {
      ldenVm.GetExcelTable = GetExcelTable;
    }
  }
  private byte[] GetExcelTable()
  {
    return GetExcelTable(_gridLden);
  }

  /// <summary>
  /// The output is HTML, as set in the options. On failure the error is logged and an empty array
  /// is returned, never null.
  /// </summary>
  private byte[] GetExcelTable(RadGridView grid)
  {
    byte[] bytes = new byte[0];
    try
    {
      using (MemoryStream reportDataStream = new MemoryStream())
      {
        grid.Export(reportDataStream, new GridViewExportOptions()
        {
          Format = ExportFormat.Html,
          ShowColumnFooters = true,
          ShowColumnHeaders = true,
          ShowGroupFooters = true,
        });
        bytes = reportDataStream.ToArray();
      }
    }
    catch (Exception ex)
    {
      this._log.Log.Error(ex);
    }
    return bytes;
  }

  /// <summary>
  /// Runs for each exported element. After a row, it writes that row's child grid, built from the
  /// hierarchy template with the row item as DataContext. A child with its own hierarchy is
  /// exported recursively so its rows are expanded too; otherwise a flat ToHtml is enough.
  /// </summary>
  private void _gridLden_ElementExported(object sender, GridViewElementExportedEventArgs e)
  {
    // we handle the Row element
    if (e.Element == ExportElement.Row)
    {
      // we cast the sender to RadGridView
      var grid = sender as RadGridView;
      if (grid != null)
      {
        // we get the HierarchyChildTemplate and load its content
        var childContent = grid.HierarchyChildTemplate.LoadContent() as RadGridView;

        // we need to set the DataContext of the loaded content
        childContent.DataContext = e.Context;

        // we check if the child grid has its own hierarchy template
        if (childContent.HierarchyChildTemplate?.HasContent ?? false)
        {
          byte[] btmp = GetExcelTable(childContent);
          e.Writer.Write(System.Text.Encoding.Default.GetString(btmp));
        }
        else
        {
          string htmlText = childContent.ToHtml();
          // and write it to the stream
          e.Writer.Write(htmlText);
        }
      }
    }
  }

  /// <summary>
  /// Nested grids reuse the same row handling, so every level is expanded in the export.
  /// </summary>
  private void _firstLevelGrid_ElementExported(object sender, GridViewElementExportedEventArgs e)
  {
    this._gridLden_ElementExported(sender, e);
  }

  private void _secondLevelGrid_ElementExported(object sender, GridViewElementExportedEventArgs e)
  {
    this._gridLden_ElementExported(sender, e);
  }
}
