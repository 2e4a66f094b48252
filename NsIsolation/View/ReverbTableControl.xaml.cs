/*
 * Code-behind for a WPF control that shows reverberation results in a master RadGridView, with a
 * nested RadGridView in each row's details, and builds every column in code. The master layout has
 * five general columns followed by one column per entry in Bands. The detail layout has four
 * general columns followed by the same band columns, and its leading widths are kept in line with
 * the master's general area. GridDecay_Loaded must run before any detail grid can initialise,
 * because it sets _gridDecay. Clicking a master header calls SelectColumn, which highlights the
 * band in the master and in every expanded detail grid. It then writes the band index back to the
 * active table view model.
 */
using MiriLia.NsModules.NsIsolation.Converter;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ResourceDictionaries.Converter;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace MiriLia.NsModules.NsIsolation.View
{
	/// <summary>
	/// Logica di interazione per ReverbTableControl.xaml
	/// </summary>
	public partial class ReverbTableControl : UserControl
	{
		/// <summary>
		/// Holds a band index counted from the first band column, so changing it highlights master
		/// column BandSelected + NUM_GENERAL_COLS; for example, 0 selects column 5.
		/// </summary>
		public static readonly DependencyProperty BandSelectedProperty = DependencyProperty.Register(nameof(BandSelected), typeof(int), typeof(ReverbTableControl), new PropertyMetadata(0, OnBandSelectedChanged));

		/// <summary>
		/// A change rebuilds the master and detail columns, but only once the master grid has
		/// loaded.
		/// </summary>
		public static readonly DependencyProperty BandsProperty = DependencyProperty.Register(nameof(Bands), typeof(double[]), typeof(ReverbTableControl), new PropertyMetadata(Db.OctaveMeasureDoc.GetThirdBands(), BandsChanged));

		/// <summary>
		/// Stays null until GridDecay_Loaded runs; BandsChanged, OnBandSelectedChanged and
		/// GridDetail_Loaded do nothing until then.
		/// </summary>
		private RadGridView _gridDecay;

		/// <summary>
		/// Holds the detail grids that GridDetail_Loaded has initialised, each at most once, so
		/// that band or width changes can reach them.
		/// </summary>
		private List<RadGridView> _gridDetail = new List<RadGridView>();

		/// <summary>
		/// UniqueName of the dynamic column, which lets GridMisure_ColumnWidthChanging recognise a
		/// resize of that column.
		/// </summary>
		private const string COLNAME_DINAMICA = "dinamica";

		/// <summary>
		/// Numero di colonne iniziali che fanno parte degli aggregati generali e non delle singole decade
		/// </summary>
		public const int NUM_GENERAL_COLS = 5;

		private BaseLogged _log = new BaseLogged();

		/// <summary>
		/// Blocks a re-entrant SelectColumn while one is running, for example if writing
		/// BandSelected to the view model feeds back into OnBandSelectedChanged.
		/// </summary>
		private bool _onSelectColumn = false;

		/// <summary>
		/// Holds the detail grids whose rows are expanded, as tracked by
		/// GridMisure_RowDetailsVisibilityChanged; only these receive the band highlight.
		/// </summary>
		private List<RadGridView> _openDetails = new List<RadGridView>();

		public ReverbTableControl()
		{
			InitializeComponent();
		}

		#region INTERACTION

		public int BandSelected
		{
			get { return (int)GetValue(BandSelectedProperty); }
			set { SetValue(BandSelectedProperty, value); }
		}

		private static void OnBandSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ReverbTableControl control)
				control.OnBandSelectedChanged(e);
		}

		private void OnBandSelectedChanged(DependencyPropertyChangedEventArgs e)
		{
			// Accepts only indexes that map to an existing band column; with 36 columns, values 0
			// to 30 pass.
			if (_gridDecay != null && 0 <= BandSelected && BandSelected < _gridDecay.Columns.Count - NUM_GENERAL_COLS)
			{
				SelectColumn(_gridDecay, _gridDecay.Columns[BandSelected + NUM_GENERAL_COLS]);
			}
		}

		public double[] Bands
		{
			get { return (double[])GetValue(BandsProperty); }
			set { SetValue(BandsProperty, value); }
		}

		private static void BandsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ReverbTableControl control)
				control.BandsChanged(e);
		}

		private void BandsChanged(DependencyPropertyChangedEventArgs e)
		{
			// If the master has not loaded yet, nothing is rebuilt here, and GridDecay_Loaded
			// builds the columns later from the current Bands.
			if (DataContext is AnalisiNavigationItem analisiNavItem && _gridDecay != null)
			{
				if (analisiNavItem.MainVM.AnalisiAttiva?.Reverberation is not null)
				{
					InitColumns(_gridDecay, analisiNavItem.MainVM.AnalisiAttiva.Reverberation);
					if (_gridDetail?.Count > 0)
					{
						foreach (RadGridView grid in _gridDetail)
						{
							// Detail grids are rebuilt with the detail layout, never the master
							// one.
							InitColumns(grid, analisiNavItem.MainVM.AnalisiAttiva.Reverberation, false);
						}
					}
				}
			}
		}

		#endregion

		private void SelectColumn(RadGridView grid, GridViewColumn column)
		{
			if (column != null)
			{
				if (DataContext is AnalisiNavigationItem analisiNavItem)
				{
					if (analisiNavItem.MainVM.AnalisiAttiva?.Reverberation?.TableActive != null
						&& grid != null
						&& !_onSelectColumn)
					{
						// The flag is cleared at the end of the block, so only calls nested inside
						// this one are ignored.
						_onSelectColumn = true;
						DeselectAllColumns(grid);
						// The clicked master column turns Coral, and matching columns in expanded
						// details turn LightCoral.
						column.Background = new SolidColorBrush(Colors.Coral);
						SelectDetailColumn(grid, column);

						// Converts the column position to a band index; clicking header 7 stores
						// 2, and a general header at position 2 stores -3. Position 0 is left out.
						var index = grid.Columns.IndexOf(column);
						if (1 <= index && index <= grid.Columns.Count)
						{
							analisiNavItem.MainVM.AnalisiAttiva.Reverberation.TableActive.BandSelected = index - NUM_GENERAL_COLS;
						}
						_onSelectColumn = false;
					}
				}
			}
		}

		/// <summary>
		/// Matches columns by UniqueName, and band columns use the band's text in both layouts, so
		/// the same band lights up in every expanded detail; every other column there loses its
		/// background.
		/// </summary>
		private void SelectDetailColumn(RadGridView grid, GridViewColumn column)
		{
			if (column != null && grid != null)
			{
				foreach (var openGrid in _openDetails)
				{
					foreach (var openCol in openGrid.Columns)
					{
						if (openCol.UniqueName == column.UniqueName)
							openCol.Background = new SolidColorBrush(Colors.LightCoral);
						else
							openCol.Background = null;
					}
				}

			}
		}

		/// <summary>
		/// Only headers that are DependencyObjects, such as the band headers built from a template,
		/// have their first Image hidden; string headers only lose their background.
		/// </summary>
		private void DeselectAllColumns(RadGridView grid)
		{
			foreach (var col in grid.Columns)
			{
				if (col.Header is DependencyObject dpObj)
				{
					var img = dpObj.ChildrenOfType<Image>().FirstOrDefault();
					if (img != null)
						img.Visibility = Visibility.Hidden;
				}
				col.Background = null;
			}
		}

		#region INIT GRID

		/// <summary>
		/// The master layout adds the toggle-details, dynamic-confirm and select columns, then the
		/// image and dynamic columns, which gives NUM_GENERAL_COLS = 5. The detail layout adds the
		/// activate and name columns, then the same image and dynamic columns, with the dynamic
		/// column hidden.
		/// </summary>
		private void InitColumns(RadGridView grid, ReverbAnalisiVM vm, bool master = true)
		{
			// Clearing first lets this method be called again on a grid without duplicating
			// columns.
			grid.Columns.Clear();
			if (master)
			{
				var expandColumn = new GridViewToggleRowDetailsColumn();
				grid.Columns.Add(expandColumn);

				var dataTemplate = this.FindResource("ColumnSelectDinamicaTemplate") as DataTemplate;
				grid.Columns.Add(new GridViewDataColumn() { Header = "", CellTemplate = dataTemplate });
				grid.Columns.Add(new GridViewSelectColumn());
			}
			else
			{
				var dataTemplate = this.FindResource("ColumnActivateDetailMeasure") as DataTemplate;
				grid.Columns.Add(new GridViewDataColumn() { CellTemplate = dataTemplate, UniqueName = "Activate", Width = 32 });

				var automationColumn = CreateMiusraNameColumn();
				grid.Columns.Add(automationColumn);
			}

			GridViewImageColumn imgColumn = new GridViewImageColumn()
			{
				Header = "",
				DataMemberBinding = new Binding
				{
					Path = new PropertyPath(nameof(DinamicaSpectreValue.DecayType)),
					Converter = new DecayTypeToIcon()
				},
				ImageWidth = 16,
				ImageHeight = 16,
				IsReadOnly = true
			};
			grid.Columns.Add(imgColumn);

			GridViewDataColumn dinamicaColumn = new GridViewDataColumn()
			{
				Header = Utility.LoadString("ReverberationDinamicaColHeader"),
				DataMemberBinding = new Binding { Path = new PropertyPath(nameof(DinamicaSpectreValue.DinamicaText)) },
				IsVisible = master,
				IsSortable = false,
				IsReadOnly = true,
				UniqueName = COLNAME_DINAMICA
			};
			// Without an active table, the dynamic and band columns are left out, so the grid
			// keeps only its leading columns.
			var table = vm.TableActive;
			if (table != null)
			{
				// Supplies the footer value of the dynamic column, computed from the active table.
				dinamicaColumn.AggregateFunctions.Add(new AggregateTRAggregateMeaning(table));
				grid.Columns.Add(dinamicaColumn);

				// The loop index i is passed along so each column can bind to BandsVisibility[i].
				for (int i = 0; i < Bands.Length; i++)
				{
					var colBnd = CreateBandColumn(vm, i);
					grid.Columns.Add(colBnd);
				}
			}
		}

		private static GridViewDataColumn CreateMiusraNameColumn()
		{
			var grdViewCol = new GridViewDataColumn()
			{
				Header = Utility.LoadString("MisuraColHeader"),
				DataMemberBinding = new Binding { Path = new PropertyPath("MisuraName") },
				CellStyle = new Style(typeof(GridViewCell))
				{
					Setters =
					{
						new Setter
						{
							Property = Control.FontWeightProperty,
							Value= FontWeights.Bold
						}
					}
				}
			};
			return grdViewCol;
		}

		private GridViewDataColumn CreateBandColumn(ReverbAnalisiVM vm, int i)
		{
			var headerTempl = (DataTemplate)FindResource("HeaderBandTemplate");
			// LoadContent creates a fresh header tree for each column, so each band's TextBlock
			// can be set on its own.
			var headerHz = headerTempl.LoadContent();
			var headerText = headerHz.ChildrenOfType<TextBlock>()?.FirstOrDefault();
			if (headerText != null)
				headerText.Text = Facility.GetKilo(Bands[i].ToString(), $"Hz{Environment.NewLine}[sec]");
			var gridViewClm = new GridViewDataColumn()
			{
				Header = headerHz,
				DataMemberBinding = new Binding
				{
					Path = new PropertyPath($"{nameof(DinamicaSpectreValue.Value)}.Values[" + Bands[i].ToString().Replace(',', '.') + "]"),
					StringFormat = "F2",
					Converter = new MillisecondsToSeconds(),
					ConverterParameter = Bands[i].ToString()
				},
				IsSortable = false,
				IsReadOnly = true,
				UniqueName = Bands[i].ToString()
			};

			if (DataContext is AnalisiNavigationItem dataContext)
			{
				// A partition takes priority over equipment; if neither is registered, the
				// column's visibility is not bound.
				if (dataContext.MainVM.PartitionAttiva != null
					&& dataContext.MainVM.PartitionAttiva.Partition != null
					&& dataContext.MainVM.Partitions.ContainsKey(dataContext.MainVM.PartitionAttiva.Partition.Id))
				{
					var id = dataContext.MainVM.PartitionAttiva.Partition.Id;
					// The two-way binding lets column visibility and the table's BandsVisibility
					// flag drive each other.
					gridViewClm.SetBinding(GridViewColumn.IsVisibleProperty, new Binding()
					{
						Path = new PropertyPath($"{nameof(AnalisiNavigationItem.MainVM)}.{nameof(IsolationMainVM.Partitions)}[{id}].{nameof(AnalisiVM.Reverberation)}.{nameof(ReverbAnalisiVM.Table)}.{nameof(ReverbTableVM.BandsVisibility)}[{i}]"),
						Mode = BindingMode.TwoWay
					});
				}
				else if (dataContext.MainVM.EquipmentAttivo != null
					&& dataContext.MainVM.EquipmentAttivo.Equipment != null
					&& dataContext.MainVM.Equipments.ContainsKey(dataContext.MainVM.EquipmentAttivo.Equipment.Id))
				{
					var id = dataContext.MainVM.EquipmentAttivo.Equipment.Id;
					gridViewClm.SetBinding(GridViewColumn.IsVisibleProperty, new Binding()
					{
						Path = new PropertyPath($"{nameof(AnalisiNavigationItem.MainVM)}.{nameof(IsolationMainVM.Equipments)}[{id}].{nameof(AnalisiVM.Reverberation)}.{nameof(ReverbAnalisiVM.TableEquipment)}.{nameof(ReverbTableVM.BandsVisibility)}[{i}]"),
						Mode = BindingMode.TwoWay
					});
				}
			}

			// Supplies the band's footer value, shown with two decimals.
			gridViewClm.AggregateFunctions.Add(new AggregateTRFunction(vm, Bands[i]) { ResultFormatString = "{0:F2}" });

			return gridViewClm;
		}

		private void UpdateReverberationTime()
		{
		}


		#endregion

		private void GridDecay_Loaded(object? sender, RoutedEventArgs e)
		{
			if (sender is RadGridView grid && DataContext is AnalisiNavigationItem dataContext)
			{
				_gridDecay = grid;
				// In the footer row, the first four cells collapse and cell 4 spans the summed
				// width of the five general columns, so the dynamic aggregate sits under the
				// general area.
				_gridDecay.RowLoaded += (object? s, RowLoadedEventArgs d) =>
				{
					if (d.Row.Name.Equals("PART_FOOTERROW", StringComparison.CurrentCultureIgnoreCase))
					{
						for (int j = 0; j < 4; j++)
						{
							d.Row.Cells[j].Width = 0;
						}
						d.Row.Cells[4].Width = GetColumnWidthCumulative(_gridDecay, 5);
					}
				};
				if (dataContext.MainVM.AnalisiAttiva?.Reverberation.TableActive != null)
					dataContext.MainVM.AnalisiAttiva.Reverberation.TableActive.UpdateReverberationTimeAction = UpdateReverberationTime;
				if (dataContext.MainVM.EquipmentAttivo?.Reverberation.TableEquipment != null)
					dataContext.MainVM.EquipmentAttivo.Reverberation.TableEquipment.UpdateReverberationTimeAction = UpdateReverberationTime;

				// Passing true means header clicks still arrive after the grid has marked the
				// event handled.
				grid.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown), true);

				if (dataContext.MainVM.PartitionAttiva?.Partition is not null && dataContext.MainVM.Partitions.ContainsKey(dataContext.MainVM.PartitionAttiva.Partition.Id))
				{
					// The partition is checked first; the equipment case applies only when there
					// is no registered active partition.
					BindingsForPartition(grid, dataContext.MainVM.PartitionAttiva);
				}
				else if (dataContext.MainVM.EquipmentAttivo?.Equipment is not null && dataContext.MainVM.Equipments.ContainsKey(dataContext.MainVM.EquipmentAttivo.Equipment.Id))
				{
					BindingsForEquipment(grid, dataContext.MainVM.EquipmentAttivo);
				}

				var vm = dataContext.MainVM.AnalisiAttiva?.Reverberation ?? dataContext.MainVM.EquipmentAttivo?.Reverberation;
				// Columns are built only on an empty grid, so a repeated Loaded event keeps them;
				// later band changes go through BandsChanged.
				if (grid.Columns.Count == 0 && vm is not null)
				{
					InitColumns(grid, vm);
				}
				vm?.Table?.ColumnsInitialized();
				vm?.TableEquipment?.ColumnsInitialized();
			}
		}

		private static void BindingsForPartition(RadGridView grid, AnalisiVM pa)
		{
			// The caller has already checked that Partition is not null.
			var id = pa.Partition!.Id;
			// The path is resolved against the grid's inherited DataContext and indexes Partitions
			// by id.
			grid.SetBinding(RadGridView.ItemsSourceProperty,
						new Binding()
						{
							Path = new PropertyPath($"{nameof(AnalisiNavigationItem.MainVM)}.{nameof(IsolationMainVM.Partitions)}[{id}].{nameof(AnalisiVM.Reverberation)}.{nameof(ReverbAnalisiVM.Table)}.{nameof(ReverbTableVM.TableMaster)}"),
						});
			// Two-way, so the selected row and the table's TableMasterActiveRow stay in sync.
			grid.SetBinding(RadGridView.SelectedItemProperty, new Binding()
			{
				Path = new PropertyPath($"{nameof(AnalisiNavigationItem.MainVM)}.{nameof(IsolationMainVM.Partitions)}[{id}].{nameof(AnalisiVM.Reverberation)}.{nameof(ReverbAnalisiVM.Table)}.{nameof(ReverbTableVM.TableMasterActiveRow)}"),
				Mode = BindingMode.TwoWay
			});
		}

		private static void BindingsForEquipment(RadGridView grid, AnalisiEquipmentVM ea)
		{
			// The caller has already checked that Equipment is not null.
			var id = ea.Equipment!.Id;
			grid.SetBinding(RadGridView.ItemsSourceProperty,
						new Binding()
						{
							Path = new PropertyPath($"{nameof(AnalisiNavigationItem.MainVM)}.{nameof(IsolationMainVM.Equipments)}[{id}].{nameof(AnalisiEquipmentVM.Reverberation)}.{nameof(ReverbAnalisiVM.TableEquipment)}.{nameof(ReverbTableVM.TableMaster)}"),
						});
			grid.SetBinding(RadGridView.SelectedItemProperty, new Binding()
			{
				Path = new PropertyPath($"{nameof(AnalisiNavigationItem.MainVM)}.{nameof(IsolationMainVM.Equipments)}[{id}].{nameof(AnalisiEquipmentVM.Reverberation)}.{nameof(ReverbAnalisiVM.TableEquipment)}.{nameof(ReverbTableVM.TableMasterActiveRow)}"),
				Mode = BindingMode.TwoWay
			});
		}

		private void GridDetail_Loaded(object? sender, RoutedEventArgs e)
		{
			if (sender is RadGridView grid && DataContext is AnalisiNavigationItem dataContext)
			{
				if (_gridDecay != null)
				{
					// Removing before adding keeps a reloaded grid listed once.
					if (_gridDetail.Contains(grid))
					{
						_gridDetail.Remove(grid);
					}
					_gridDetail.Add(grid);

					var vm = dataContext.MainVM.AnalisiAttiva?.Reverberation ?? dataContext.MainVM.EquipmentAttivo?.Reverberation;
					if (vm is not null)
					{
						InitColumns(grid, vm, false);
						double masterWidth = GetColumnWidthCumulative(_gridDecay, NUM_GENERAL_COLS);
						// The detail's activate, name and image columns must together match the
						// master's five general columns, because the detail's dynamic column is
						// hidden. For example, a 300-wide master area with a 32-wide column 0 and
						// a 24-wide column 2 gives the name column 244.
						grid.Columns[1].Width = masterWidth - grid.Columns[0].ActualWidth - grid.Columns[2].ActualWidth;
					}
				}
			}
		}

		private void ButtonSelectDinamica_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is RadToggleButton button
			&& DataContext is AnalisiNavigationItem dataContext)
			{
				if (dataContext.MainVM.AnalisiAttiva?.Reverberation.TableActive is not null)
				{
					button.Command = dataContext.MainVM.AnalisiAttiva.Reverberation.TableActive.ConfirmReverberationDynamicCommand;
					// DataContextChanged can fire repeatedly for one button, so IsChecked is bound
					// to IsConfirmed only if no binding exists yet.
					if (button.ParentOfType<GridViewRow>().DataContext is DinamicaSpectreValue dsv
						&& button.GetBindingExpression(ToggleButton.IsCheckedProperty) == null)
					{
						button.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Path = new PropertyPath(nameof(DinamicaSpectreValue.IsConfirmed)) });
					}
				}
			}
		}

		private void GridMisure_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
		{
			// Only a resize of the dynamic column propagates to the detail grids.
			if (sender is RadGridView grid && _gridDetail != null && e.Column.UniqueName == COLNAME_DINAMICA)
			{
				double masterWidth = GetColumnWidthCumulative(grid, NUM_GENERAL_COLS);
				foreach (var gridDetail in _gridDetail)
				{
					gridDetail.Columns[0].Width = masterWidth;
				}
			}
		}

		/// <summary>
		/// Sums the ActualWidth of the first numCum columns, for example 20+30+40+24+120 = 234. A
		/// grid with fewer columns throws.
		/// </summary>
		private static double GetColumnWidthCumulative(RadGridView grid, int numCum)
		{
			double CumWidth = 0;
			for (int i = 0; i < numCum; i++)
			{
				CumWidth += grid.Columns[i].ActualWidth;
			}
			return CumWidth;
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var el = e.OriginalSource as FrameworkElement;
			// A click outside any header gives a null column, which SelectColumn ignores.
			var column = el?.ParentOfType<GridViewHeaderCell>()?.Column;
			SelectColumn(sender as RadGridView, column);
		}

		private void GridMisure_RowDetailsVisibilityChanged(object sender, GridViewRowDetailsEventArgs e)
		{
			if (e.DetailsElement is RadGridView grid)
			{
				if (e.Visibility == Visibility.Visible)
				{
					_openDetails.Add(grid);
				}
				else
				{
					// Removing a grid that is not listed changes nothing.
					_openDetails.Remove(grid);
				}
			}
		}

		private void ActivateButton_Loaded(object? sender, RoutedEventArgs e)
		{
			if (sender is RadToggleButton rbtt)
			{
				// Binds two-way to the row's Value.Active, and the tooltip to Value.ActiveTooltip;
				// setting these on each load replaces the earlier bindings.
				rbtt.SetBinding(ToggleButton.IsCheckedProperty, new Binding()
				{
					Path = new PropertyPath($"{nameof(DinamicaSpectreValue.Value)}.{nameof(SpectreValue.Active)}"),
					Mode = BindingMode.TwoWay
				});
				rbtt.SetBinding(ToolTipProperty, new Binding()
				{
					Path = new PropertyPath($"{nameof(DinamicaSpectreValue.Value)}.{nameof(SpectreValue.ActiveTooltip)}")
				});
			}
		}
	}
}
