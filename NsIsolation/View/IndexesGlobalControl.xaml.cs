/*
 * Builds the global index display from Runs bound into MainVM.Partitions[Id].Indexes.Global of the
 * active partition. Name handlers call DefineRun to compose the name from bound Name, Superscript
 * and Subscript runs plus an optional literal suffix. Value handlers call AddRunValue to show
 * IndexValue with the matching suffix, followed by a fixed " dB " run. Both helpers clear the
 * TextBlock's inlines before adding, so repeated DataContext changes replace the content instead
 * of appending; the Ctr pair also binds Visibility to IsCalpestio.
 */
using System.Windows;
using System.Windows.Controls;
using MiriLia.NsModules.NsIsolation.Model.Plot;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ResourceDictionaries.Converter;
using Telerik.Windows.Controls;
using Binding = System.Windows.Data.Binding;
using Run = System.Windows.Documents.Run;
using UserControl = System.Windows.Controls.UserControl;

namespace MiriLia.NsModules.NsIsolation.View;

public partial class IndexesGlobalControl : UserControl
{
  public IndexesGlobalControl()
  {
    InitializeComponent();
  }


  private void IndiceGlobaleName_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav)
    {
      if (nav.MainVM.PartitionAttiva?.Indexes.Global != null)
      {
        var tb = sender as TextBlock;
        if (tb != null)
        {
          // Replaces the Runs of the TextBlock, so every DataContext change that passes the
          // checks rebuilds the name once.
          DefineRun(nav, tb);
        }
      }
    }
  } 
  /// <summary>
  /// An empty postfix selects the plain IndexValue property.
  /// </summary>
  private void IndiceGlobaleValue_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav)
    {
      if (nav.MainVM.PartitionAttiva?.Indexes.Global != null)
      {
        var tb = sender as TextBlock;
        if (tb != null)
        {
          AddRunValue(tb, nav.MainVM.PartitionAttiva, "");
        }
      }
    }
  }
  /// <summary>
  /// Same name runs as the plain index, with " + C" appended as literal text after them.
  /// </summary>
  private void IndiceGlobaleCName_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav)
    {
      if (nav.MainVM.PartitionAttiva?.Indexes.Global != null)
      {
        var tb = sender as TextBlock;
        if (tb != null)
        {
          DefineRun(nav, tb, "C");
        }
      }
    }
  }
  /// <summary>
  /// Postfix "C" makes the bound path end in IndexValueC.
  /// </summary>
  private void IndiceGlobaleCValue_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav)
    {
      if (nav.MainVM.PartitionAttiva?.Indexes.Global != null)
      {
        var tb = sender as TextBlock;
        if (tb != null)
        {
          AddRunValue(tb, nav.MainVM.PartitionAttiva,"C");
        }
      }
    }
  }
  /// <summary>
  /// Besides the name with " + Ctr", the TextBlock's Visibility comes from IsCalpestio through
  /// BooleanToVisibilityRev; that binding has no Source, so it resolves against the TextBlock's
  /// DataContext.
  /// </summary>
  private void IndiceGlobaleCtrName_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav)
    {
      if (nav.MainVM.PartitionAttiva?.Indexes.Global != null)
      {
        var tb = sender as TextBlock;
        if (tb != null)
        {
          DefineRun(nav, tb, "Ctr");
          
          var vm = nav.MainVM.PartitionAttiva;
          tb.SetBinding(VisibilityProperty, new Binding()
          {
            Path = new PropertyPath($"MainVM.Partitions[{vm.Partition.Id}].Indexes.IsCalpestio"),
            Converter = new BooleanToVisibilityRev()
          });
        }
      }
    }
  }
  /// <summary>
  /// Mirrors the Ctr name: the value comes from IndexValueCtr, and the same IsCalpestio visibility
  /// binding makes name and value show or hide together.
  /// </summary>
  private void IndiceGlobaleCtrValue_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav)
    {
      if (nav.MainVM.PartitionAttiva?.Indexes.Global != null)
      {
        var tb = sender as TextBlock;
        if (tb != null)
        {
          AddRunValue(tb, nav.MainVM.PartitionAttiva,"Ctr");
          var vm = nav.MainVM.PartitionAttiva;
          tb.SetBinding(VisibilityProperty, new Binding()
          {
            Path = new PropertyPath($"MainVM.Partitions[{vm.Partition.Id}].Indexes.IsCalpestio"),
            Converter = new BooleanToVisibilityRev()
          });
        }
      }
    }
  }
  
  /// <summary>
  /// Superscript and Subscript runs get font size 15 while the name keeps the inherited size;
  /// because all three are bound, their text follows the Global.Index properties without rebuilding
  /// the inlines.
  /// </summary>
  private static void DefineRun(AnalisiNavigationItem nav, TextBlock tb, string postfix = "")
  {
    if(nav.MainVM.PartitionAttiva!=null)
    {
      tb.Inlines.Clear();
      AddRun(tb, nav.MainVM.PartitionAttiva, ".Name",-1);
      AddRun(tb, nav.MainVM.PartitionAttiva, ".Superscript",15);
      AddRun(tb, nav.MainVM.PartitionAttiva, ".Subscript",15);

      if (!string.IsNullOrEmpty(postfix))
      {
        tb.Inlines.Add(new Run($" + {postfix}"));
      }
    }
  }
  /// <summary>
  /// Appends the given property to Global.Index, so ".Superscript" gives a path ending in
  /// Global.Index.Superscript; a fontSize of zero or less leaves FontSize unset and the run
  /// inherits it.
  /// </summary>
  private static Run AddRun(TextBlock tb, AnalisiVM partitionAttiva, string property, int fontSize = -1)
  {
    var run = new Run();
    run.SetBinding(Run.TextProperty, new Binding()
    {
      Path = new PropertyPath($"MainVM.Partitions[{partitionAttiva.Partition.Id}].Indexes.Global.Index{property}")
    });
    if (fontSize > 0)
    {
      run.FontSize = fontSize;
    }
    tb.Inlines.Add(run);
    return run;
  }
  /// <summary>
  /// With postfix "Ctr" and Id 2 the path is MainVM.Partitions[2].Indexes.Global.IndexValueCtr, and
  /// the unit text is a separate unbound Run after it.
  /// </summary>
  private static Run AddRunValue(TextBlock tb, AnalisiVM partitionAttiva, string postfix)
  {
    tb.Inlines.Clear();
    var run = new Run();
    run.SetBinding(Run.TextProperty, new Binding()
    {
      Path = new PropertyPath($"MainVM.Partitions[{partitionAttiva.Partition.Id}].Indexes.Global.IndexValue{postfix}"),
    });
    tb.Inlines.Add(run);
    tb.Inlines.Add(new Run(" dB "));
    return run;
  }
}
