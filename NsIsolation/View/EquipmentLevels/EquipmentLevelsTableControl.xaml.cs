/*
 * Fills a Telerik RadGridView with the measurement rows of the active equipment and builds its
 * columns in code. On load, the grid's items and selected item are bound by path through the
 * equipment's Id in MainVM.Equipments. A fixed set of timestamp and A/C-weighted level columns is
 * then created, and UpdateColumns is handed to the table view model as a delegate. The view model
 * can later call it to append one column per spectral band, with rotated headers, using the grid
 * kept in _grid.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.ViewModel.EquipmentLevels;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.View;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using MiriLia.NsModules.NsIsolation.ViewModel;
using System.Windows.Threading;

namespace MiriLia.NsModules.NsIsolation.View.EquipmentLevels
{
    /// <summary>
    /// Logica di interazione per EquipmentLevelsTableControl.xaml
    /// </summary>
    public partial class EquipmentLevelsTableControl : UserControl
    {
        public EquipmentLevelsTableControl()
        {
            InitializeComponent();
        }


        #region DependencyProperty Timestamp

        public static readonly DependencyProperty TimestampProperty = DependencyProperty.Register("Timestamp",
            typeof(DateTime),
            typeof(EquipmentLevelsTableControl),
            new PropertyMetadata(default(DateTime)));
        public DateTime Timestamp
        {
            get { return (DateTime)GetValue(TimestampProperty); }
            set { SetValue(TimestampProperty, value); }
        }

        #endregion

        #region DependencyProperty MisuraSelected

        public static readonly DependencyProperty MisuraSelectedProperty = DependencyProperty.Register("MisuraSelected",
            typeof(Document),
            typeof(EquipmentLevelsTableControl),
            new PropertyMetadata(null));
        public Document MisuraSelected
        {
            get { return (Document)GetValue(MisuraSelectedProperty); }
            set { SetValue(MisuraSelectedProperty, value); }
        }

        #endregion

        /// <summary>
        /// Set only in EquipmentLevelsGrid_Loaded; until then UpdateColumns does nothing.
        /// </summary>
        private RadGridView _grid;


        /// <summary>
        /// The header is the label and the unit on two lines, e.g. LAeq above [dB]. UniqueName
        /// falls back to the data member path, so the fixed columns get names such as LAeq.
        /// </summary>
        private Telerik.Windows.Controls.GridViewDataColumn GetColumn(string header, string um, string datamember, string format, string uniquename = "")
        {
            Telerik.Windows.Controls.GridViewDataColumn dataColumn = new Telerik.Windows.Controls.GridViewDataColumn();
            dataColumn.Header = $"{header}{Environment.NewLine}{um}";
            dataColumn.IsReadOnly = true;
            dataColumn.IsFilterable = false;
            dataColumn.IsSortable = false;
            dataColumn.DataMemberBinding = new System.Windows.Data.Binding(datamember);
            dataColumn.DataFormatString = format;
            dataColumn.UniqueName = string.IsNullOrEmpty(uniquename) ? datamember : uniquename;
            return dataColumn;
        }


        private void InitColumn(RadGridView grid)
        {
            // Clearing first means a repeated load drops any band columns added earlier; they
            // return only when UpdateColumns runs again.
            grid.Columns.Clear();
            grid.Columns.Add(GetColumn(Utility.LoadString("TimeStampColumnLabel"), "[s]", "Timestamp", Utility.LoadString("StringFormatTime")));
            grid.Columns.Add(GetColumn("LAFp", "[dB]", "LAFp", "N1"));
            grid.Columns.Add(GetColumn("LASp", "[dB]", "LASp", "N1"));
            grid.Columns.Add(GetColumn("LAeq", "[dB]", "LAeq", "N1"));
            grid.Columns.Add(GetColumn("LCFp", "[dB]", "LCFp", "N1"));
            grid.Columns.Add(GetColumn("LCSp", "[dB]", "LCSp", "N1"));
            grid.Columns.Add(GetColumn("LCeq", "[dB]", "LCeq", "N1"));
        }

        private void UpdateColumns(EquipmentLevelsTableVM table)
        {
            if (_grid != null)
            {
                // Cast is lazy, so each Any call below walks the current column list and sees
                // columns added earlier in the same loop. It throws InvalidCastException if the
                // grid holds a column that is not a GridViewDataColumn.
                var currentColumns = _grid.Columns.Cast<GridViewDataColumn>();
                if (currentColumns != null)
                {

                    foreach (var kvp in table.Bands)
                    {
                        // The binding path indexer needs a dot, so a key whose text is 31,5
                        // becomes Spectre.Values[31.5].
                        string bandKey = kvp.Key.ToString().Replace(',', '.');

                        // The check compares against the unreplaced key text, which is also what
                        // the new column gets as UniqueName, so a band already shown is not added
                        // a second time.
                        if (!currentColumns.Any(c => c.UniqueName == kvp.Key.ToString()))
                        {
                            var newColumn = GetColumn(table.Bands[kvp.Key].Display, "[dB]", $"Spectre.Values[{bandKey}]", "N1", kvp.Key.ToString());
                            // Header cells are centred and draw their text through the template
                            // from CreateHeaderTemplate.
                            newColumn.HeaderCellStyle = new Style(typeof(Telerik.Windows.Controls.GridView.GridViewHeaderCell))
                            {
                                Setters =
                                {
                                    new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                                    new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                                    new Setter(ContentControl.ContentTemplateProperty, CreateHeaderTemplate())

                                }
                            };
                            _grid.Columns.Add(newColumn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a template whose TextBlock binds to the header content itself and is turned 90
        /// degrees by a layout transform, so the column width follows the text height rather than
        /// its length.
        /// </summary>
        private DataTemplate CreateHeaderTemplate()
        {
            DataTemplate template = new DataTemplate();

            // Fabbrica per la TextBlock che conterrà la rotazione
            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            // Binding per il contenuto del TextBlock (Header)
            textBlockFactory.SetBinding(TextBlock.TextProperty, new Binding());
            // Impostazione della rotazione
            textBlockFactory.SetValue(TextBlock.LayoutTransformProperty, new RotateTransform(90));
            // Definizione del VisualTree
            template.VisualTree = textBlockFactory;

            return template;
        }
        private void EquipmentLevelsGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var NavMain = DataContext as AnalisiNavigationItem;
            if (NavMain != null)
            {
                if (NavMain.MainVM.EquipmentAttivo != null)
                {              
                    // The bindings below index Equipments by this Id, so they would not resolve
                    // for an equipment missing from the dictionary.
                    if (NavMain.MainVM.Equipments.ContainsKey(NavMain.MainVM.EquipmentAttivo.Id))
                    {
                        var grid = sender as RadGridView;
                        if (grid != null)
                        {
                            // Both paths are relative to the DataContext and are built once from
                            // the Id active at load time; they are not rebuilt here if the active
                            // equipment changes later.
                            grid.SetBinding(RadGridView.ItemsSourceProperty, new System.Windows.Data.Binding($"MainVM.Equipments[{NavMain.MainVM.EquipmentAttivo.Id}].Levels.Table.Misure"));
                            grid.SetBinding(RadGridView.SelectedItemProperty, new System.Windows.Data.Binding($"MainVM.Equipments[{NavMain.MainVM.EquipmentAttivo.Id}].Levels.Table.MisuraSelected"));
                            InitColumn(grid);
                            _grid =  grid;

                            // Assigned after _grid is set, so a call from the view model right
                            // away already finds the grid.
                            NavMain.MainVM.EquipmentAttivo.Levels.Table.UpdateColumns = new Action<EquipmentLevelsTableVM>(UpdateColumns);
                        }
                    }
                }
            }
        }
    }
}
