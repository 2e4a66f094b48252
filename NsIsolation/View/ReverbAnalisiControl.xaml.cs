/*
 * Code-behind for a reverberation analysis view. When its panes and child controls receive a data
 * context, it attaches bindings whose paths point into the partition or equipment dictionary entry
 * of the active analysis. Two buttons export the active reverberation tables. Each handler reads
 * the same AnalisiNavigationItem DataContext and uses its MainVM to choose between the partition
 * branch and the equipment branch. The JSON export serializes the view model's active table, while
 * the Excel export walks the visual tree and writes one workbook per grid it finds; both remember
 * the chosen path through Configurator.
 */
using MiriLia.NsModules.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel;
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using MiriLia.NsModules;
using MiriLia.NsModules.Configurazione;
using MiriLia.NsModules.ResourceDictionaries.Converter;
using MiriLia.NsModules.ResourceDictionaries;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for ReverbAnalisiControl.xaml
    /// </summary>
    public partial class ReverbAnalisiControl : UserControl
    {
        public ReverbAnalisiControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds the pane header to the TimePlot header of the active analysis. The analysis is
        /// tested for a non-null Id but indexed by BuildingElementId. An AnalisiEquipmentVM selects
        /// Equipments and anything else selects Partitions, so key E1 on an equipment analysis
        /// gives MainVM.Equipments[E1].Reverberation.TimePlot.Header. The binding has no Source, so
        /// it resolves against the pane's own DataContext. With no active analysis, the header is
        /// left unchanged.
        /// </summary>
        private void DecayPlotPane_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is Telerik.Windows.Controls.RadPane pane && DataContext is AnalisiNavigationItem nav)
            {
                if (nav.MainVM.AnalisiAttiva?.Id!=null)
                {
                    string key = nav.MainVM.AnalisiAttiva.BuildingElementId;
                    string propertyPath;

                    propertyPath = nav.MainVM.AnalisiAttiva is AnalisiEquipmentVM
                        ? $"MainVM.Equipments[{key}].Reverberation.TimePlot.Header"
                        : $"MainVM.Partitions[{key}].Reverberation.TimePlot.Header";

                    pane.SetBinding(Telerik.Windows.Controls.HeaderedContentControl.HeaderProperty, new Binding
                    {
                        Path = new PropertyPath(propertyPath)
                    });
                }
            }
        }

        /// <summary>
        /// Same scheme as the decay pane handler, but the header path ends in DecayPlot instead of
        /// TimePlot.
        /// </summary>
        private void ReverbPlotPane_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is Telerik.Windows.Controls.RadPane pane && DataContext is AnalisiNavigationItem nav)
            {
                if (nav.MainVM.AnalisiAttiva?.Id != null)
                {
                    string key = nav.MainVM.AnalisiAttiva.BuildingElementId;
                    string propertyPath;

                    propertyPath = nav.MainVM.AnalisiAttiva is AnalisiEquipmentVM
                        ? $"MainVM.Equipments[{key}].Reverberation.DecayPlot.Header"
                        : $"MainVM.Partitions[{key}].Reverberation.DecayPlot.Header";

                    pane.SetBinding(Telerik.Windows.Controls.HeaderedContentControl.HeaderProperty, new Binding
                    {
                        Path = new PropertyPath(propertyPath)
                    });
                }
            }
        }

        /// <summary>
        /// The active partition takes precedence: equipment bindings are set only when the
        /// partition Id is null or empty. If neither has an Id, bindings already on the table stay
        /// in place.
        /// </summary>
        public void ReverbTableControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ReverbTableControl table &&
                DataContext is AnalisiNavigationItem nav)
            {
                if (!string.IsNullOrEmpty(nav.MainVM.PartitionAttiva?.Partition.Id))
                {
                    SetPartitionBindings(table, nav, nav.MainVM.PartitionAttiva.Partition.Id);
                }
                else if (!string.IsNullOrEmpty(nav.MainVM.EquipmentAttivo?.Equipment.Id))
                {
                    SetEquipmentBindings(table, nav, nav.MainVM.EquipmentAttivo.Equipment.Id);
                }
            }
        }

        /// <summary>
        /// BandSelected binds TwoWay, so a band picked in the table is written back to the
        /// partition's reverberation table; Bands flows one way into the control. The nav argument
        /// is not read.
        /// </summary>
        private static void SetPartitionBindings(ReverbTableControl table, AnalisiNavigationItem nav, string key)
        {
            table.SetBinding(ReverbTableControl.BandSelectedProperty, new Binding
            {
                Path = new PropertyPath($"MainVM.Partitions[{key}].Reverberation.Table.BandSelected"),
                Mode = BindingMode.TwoWay
            });

            table.SetBinding(ReverbTableControl.BandsProperty, new Binding
            {
                Path = new PropertyPath($"MainVM.Partitions[{key}].Reverberation.Table.Bands")
            });
        }

        /// <summary>
        /// Mirrors the partition bindings, except that equipment data lives under TableEquipment
        /// rather than Table.
        /// </summary>
        private static void SetEquipmentBindings(ReverbTableControl table, AnalisiNavigationItem nav, string key)
        {
            table.SetBinding(ReverbTableControl.BandSelectedProperty, new Binding
            {
                Path = new PropertyPath($"MainVM.Equipments[{key}].Reverberation.TableEquipment.BandSelected"),
                Mode = BindingMode.TwoWay
            });

            table.SetBinding(ReverbTableControl.BandsProperty, new Binding
            {
                Path = new PropertyPath($"MainVM.Equipments[{key}].Reverberation.TableEquipment.Bands")
            });
        }

        private void RadSplitContainerTable_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Telerik.Windows.Controls.RadSplitContainer container)
            {
                // Sets the table area to 40% of this control's height at load time, so 800 px
                // gives 320 px; a zero ActualHeight at that moment gives zero.
                container.Height = this.ActualHeight * 0.4;
            }
        }

        private void ExporOnJsonReverberation_Click(object sender, RoutedEventArgs e)
        {
            // The tables of the active analysis, one row per dynamic range with its per-measurement
            // details, go to one JSON file.
            if (DataContext is not AnalisiNavigationItem nav || nav.MainVM.AnalisiAttiva?.Reverberation?.TableActive is not { } table)
                return;
            // With no remembered JSON file, the dialog opens on Reverberation.json in the
            // executing assembly's folder.
            UsedFileName lastFo = Configurator.Instance.GetLastUsedFile(SaveFileNameType.JsonFile)
                ?? new UsedFileName(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Reverberation.json"));
            string filePath = Utility.GetSaveAsPath(lastFo.Name, lastFo.Dir, Utility.LoadString("FileJsonFilter"));
            if (string.IsNullOrEmpty(filePath))
                return;
            // The path is stored before writing, so it is remembered even if the write then
            // throws.
            Configurator.Instance.AddLastUsedFile(SaveFileNameType.JsonFile, filePath);
            // The anonymous projections keep the row label, decay type, values and each detail's
            // measurement name, and their property names become the JSON keys. A null Value yields
            // null Values instead of an exception.
            var tabelle = table.TableMaster.Select(r => new
            {
                r.DinamicaText, r.DecayType, r.Value?.Values,
                Details = r.Details.Select(d => new { d.MisuraName, d.DecayType, d.Value?.Values })
            });
            // An existing file is overwritten; write errors are not caught here.
            File.WriteAllText(filePath, JsonConvert.SerializeObject(tabelle, Formatting.Indented));
        }

        private void ExporOnExcelReverberation_Click(object sender, RoutedEventArgs e)
        {
            // The table is reached through the visual tree: the clicked button's RadDocking
            // ancestor, then its first ReverbTableControl descendant. If either is missing,
            // nothing happens.
            if (sender is Telerik.Windows.Controls.RadButton button &&
                button.ParentOfType<Telerik.Windows.Controls.RadDocking>() is Telerik.Windows.Controls.RadDocking docking)
            {
                var tableControl = docking.ChildrenOfType<ReverbTableControl>().FirstOrDefault();
                if (tableControl != null)
                {
                    // Only grids present in the visual tree are collected, and their order fixes
                    // the index used in each file name.
                    var grids = tableControl.ChildrenOfType<Telerik.Windows.Controls.RadGridView>().ToList();
                    string fileNmeFilter = Utility.LoadString("FileExcelFilter");

                    string filePath = "Reverberation.xlsx";
                    UsedFileName lastFo = Configurator.Instance.GetLastUsedFile(SaveFileNameType.ReverberationExcel);
                    if (lastFo == null)
                        lastFo = new UsedFileName(filePath, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                    filePath = Utility.GetSaveAsPath(lastFo.Name, lastFo.Dir, fileNmeFilter);
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        Configurator.Instance.AddLastUsedFile(SaveFileNameType.ReverberationExcel, filePath);
                        string dirPath = Path.GetDirectoryName(filePath);
                        // The chosen name gets a timestamp and two placeholders, so one dialog
                        // yields several files; choosing Rev.xlsx gives the template
                        // Rev_<timestamp>_iii_jjj.xlsx.
                        string fileName = Path.GetFileNameWithoutExtension(filePath) + "_" + DateTime.Now.ToString("ddMMyyyy_HHmmsss") + "_iii_jjj.xlsx";
                        filePath = Path.Combine(dirPath, fileName);
                        for (int i = 0; i < grids.Count; i++)
                        {
                            // Top-level grid i gets its index padded to three digits, and the _jjj
                            // part is dropped, so grid 2 is written to Rev_<timestamp>_002.xlsx.
                            var _fileName = filePath.Replace("iii", $"{i}".PadLeft(3, '0')).Replace("_jjj", "");
                            SaveGridOnExcel(grids[i], _fileName);
                            var nestedGrids = grids[i].ChildrenOfType<Telerik.Windows.Controls.RadGridView>()?.ToList();
                            if (nestedGrids?.Count > 0)
                            {
                                for (int j = 0; j < nestedGrids.Count; j++)
                                {
                                    // A nested grid keeps both indexes, so i=2 and j=5 give
                                    // Rev_<timestamp>_002_005.xlsx.
                                    _fileName = filePath.Replace("iii", $"{i}".PadLeft(3, '0')).Replace("jjj", $"{j}".PadLeft(3, '0'));
                                    SaveGridOnExcel(nestedGrids[j], _fileName);
                                }

                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports into an in-memory stream and writes the file only when bytes were produced, so
        /// an empty export leaves no file. Any exception is swallowed, so a failing grid produces
        /// nothing and the caller's loop moves on.
        /// </summary>
        private static void SaveGridOnExcel(Telerik.Windows.Controls.RadGridView grid, string fullPath)
        {
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    Utility.ExportToExcel(grid, memoryStream, null, true);
                    var byteArray = memoryStream.ToArray();
                    if (byteArray.Length > 0)
                    {
                        File.WriteAllBytes(fullPath, byteArray);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike the table handler, each branch also checks that the Id is a dictionary key before
        /// binding, and the partition again takes precedence. ShowQualityIndexes drives the
        /// control's visibility through BooleanToVisibility.
        /// </summary>
        private void QualityControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ReverbQualityControl qualityControl && DataContext is MiriLia.NsModules.NsIsolation.ViewModel.AnalisiNavigationItem nav)
            {
                if (nav.MainVM.PartitionAttiva?.Partition != null &&
                    nav.MainVM.Partitions.ContainsKey(nav.MainVM.PartitionAttiva.Partition.Id))
                {
                    string key = nav.MainVM.PartitionAttiva.Partition.Id;
                    qualityControl.SetBinding(ReverbQualityControl.VisibilityProperty,
                        new Binding
                        {
                            Path = new PropertyPath($"MainVM.Partitions[{key}].Reverberation.ShowQualityIndexes"),
                            Converter = new BooleanToVisibility()
                        });
                }
                else if (nav.MainVM.EquipmentAttivo?.Equipment != null &&
                         nav.MainVM.Equipments.ContainsKey(nav.MainVM.EquipmentAttivo.Equipment.Id))
                {
                    string key = nav.MainVM.EquipmentAttivo.Equipment.Id;
                    qualityControl.SetBinding(ReverbQualityControl.VisibilityProperty,
                        new Binding
                        {
                            Path = new PropertyPath($"MainVM.Equipments[{key}].Reverberation.ShowQualityIndexes"),
                            Converter = new BooleanToVisibility()
                        });
                }
            }
        }
    }
}
