/*
 * Code-behind for a WPF control that shows a master Telerik grid of spectrum rows and a detail
 * grid for each row, with one column per frequency band after the general columns. When the
 * DataContext becomes an AnalisiNavigationItem whose active partition is in MainVM.Partitions, it
 * reads that partition's difference thresholds and binds BandSelected and OnRebinding to the
 * partition's table state. Loading the master grid binds its rows, builds its columns and
 * registers a refresh action that rebuilds them. Changing the selected band paints the matching
 * column, and clicking a band header moves the first vertical cursor. Expanded row ids are kept so
 * RowLoaded can reopen them, and master column widths are copied to the detail grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsModules.ResourceDictionaries;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace MiriLia.NsModules.NsIsolation.View;

public partial class LevelsTableControl : UserControl
{
	private const int WIDTH_FIRSTCOL = 143;
	private const int ACTIVATE_COL_WIDTH = 36;
	private const int WIDTH_BANDS_COL = 65;
	/// <summary>
	/// The master grid has two columns (Details expander, Type) before the band columns, so band
	/// index i is master column i + 2.
	/// </summary>
	private const int NUM_GENERAL_COLS = 2;

	/// <summary>
	/// While this is true, RowDetailsVisibilityChanged leaves _expandedRowIds unchanged, so
	/// visibility changes raised during a rebind are not recorded.
	/// </summary>
	public static readonly DependencyProperty OnRebindingProperty =
		DependencyProperty.Register("OnRebinding", typeof(bool), typeof(LevelsTableControl), new PropertyMetadata(false));

	/// <summary>
	/// Zero-based index among the band columns only, not among all grid columns; a change triggers
	/// the column highlight.
	/// </summary>
	public static readonly DependencyProperty BandSelectedProperty = DependencyProperty.Register("BandSelected",
		typeof(int), typeof(LevelsTableControl), new PropertyMetadata(0, OnBandSelectedChanged));


	/// <summary>
	/// Ids of SpectreValue rows whose details are open. RowDetailsVisibilityChanged adds and
	/// removes them, and RowLoaded reads them back.
	/// </summary>
	private List<string> _expandedRowIds = new();

	/// <summary>
	/// Read from the expander's ActualWidth before the column is added to a grid, then used in
	/// CreateMiusraNameColumn for the detail name column width.
	/// </summary>
	public double _detailsColWidth;
	private RadGridView _gridMisure;
	private RadGridView _gridDetail;

	/// <summary>
	/// Thresholds for DiffRiceventeFondo values. The defaults 10, 6 and 0 are replaced by the
	/// partition's Normativa values in OnDataContextChanged.
	/// </summary>
	private double _sogliaDifferenza1 = 10;
	private double _sogliaDifferenza2 = 6;
	private double _sogliaDifferenzaMin;

	public LevelsTableControl()
	{
		InitializeComponent();

		// Bindings and thresholds are set up again each time the DataContext changes.
		DataContextChanged += OnDataContextChanged;
	}

	public bool OnRebinding
	{
		get => (bool)GetValue(OnRebindingProperty);
		set => SetValue(OnRebindingProperty, value);
	}

	public int BandSelected
	{
		get => (int)GetValue(BandSelectedProperty);
		set => SetValue(BandSelectedProperty, value);
	}

	private static void OnBandSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is LevelsTableControl obj)
		{
			obj.OnBandSelectedChanged(e);
		}
	}

	private void OnBandSelectedChanged(DependencyPropertyChangedEventArgs e)
	{
		// Ignores the change before the master grid has loaded, and ignores indices outside the
		// band range. With 10 bands there are 12 columns, so BandSelected 3 passes (3 < 10) and
		// selects column 5.
		if (_gridMisure != null && BandSelected >= 0 && BandSelected < _gridMisure.Columns.Count - NUM_GENERAL_COLS)
		{
			SelectColumn(_gridMisure, _gridMisure.Columns[BandSelected + NUM_GENERAL_COLS]);
		}
	}

	/// <summary>
	/// Inizializza le colonne
	/// </summary>
	private void InitColumns(RadGridView grid, AnalisiVM vm, bool master = true)
	{
		// Clears and rebuilds all columns. It runs when a grid loads and again through the
		// partition's RefreshAction.
		BandWithName[] bands = vm.GetBandsLevels().ToArray();

		grid.Columns.Clear();

		if (master)
		{
			InitGeneralMasterColumns(grid);
		}
		else
		{
			InitGeneralDetailColumns(grid);
		}

		for (int i = 0; i < bands.Length; i++)
		{
			// The indexer path swaps ',' for '.', so a band written as "31,5" becomes
			// Values[31.5]. UniqueName keeps the raw text and lets ColumnWidthChanged pair columns
			// across grids. Tag carries the band for the header click handler.
			GridViewDataColumn bandColumn = new()
			{
				Header = bands[i].Display + " [dB]",
				IsSortable = false,
				Width = WIDTH_BANDS_COL,
				DataMemberBinding = new Binding()
				{
					Path = new PropertyPath("Values[" + bands[i].Band.ToString().Replace(',', '.') + "]"),

					StringFormat = "F1"
				},
				Tag = bands[i],
				UniqueName = bands[i].Band.ToString(),
				CellStyleSelector = (StyleSelector)FindResource("CustomCellStyleSelector")!
			};

			// Column visibility is bound only when the active partition is present in
			// MainVM.Partitions. Otherwise band columns stay visible by default.
			if (DataContext is AnalisiNavigationItem analisiVM && analisiVM.MainVM.PartitionAttiva is not null &&
			    analisiVM.MainVM.PartitionAttiva.Partition is not null &&
			    analisiVM.MainVM.Partitions.ContainsKey(analisiVM.MainVM.PartitionAttiva.Partition.Id))
			{
				string partitionId = analisiVM.MainVM.PartitionAttiva.Partition.Id;

				if (master)
				{
					// TwoWay, so hiding a column writes back into BandsVisibility[i]. This relies
					// on i following the band order from GetBandsLevels.
					bandColumn.SetBinding(GridViewColumn.IsVisibleProperty, new Binding
					{
						Path = new PropertyPath(
							$"MainVM.Partitions[{partitionId}].Levels.Table.BandsVisibility[{i}]"),
						Mode = BindingMode.TwoWay
					});
				}
				else
				{
					// A detail grid's context is its row item, so the path starts from the
					// DataContext of the second RadGridView ancestor to reach MainVM.
					bandColumn.SetBinding(GridViewColumn.IsVisibleProperty, new Binding
					{
						Path = new PropertyPath(
							$"DataContext.MainVM.Partitions[{partitionId}].Levels.Table.BandsVisibility[{i}]"),
						RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor,
							typeof(RadGridView), 2),
						Mode = BindingMode.TwoWay
					});
				}
			}

			grid.Columns.Add(bandColumn);
		}
	}

	/// <summary>
	/// The detail grid has three general columns (Activate, Misura, Show) against the master's two,
	/// so columns cannot be paired by index.
	/// </summary>
	private void InitGeneralDetailColumns(RadGridView grid)
	{
		DataTemplate? template0 = FindResource("ColumnActivateDetailMeasure") as DataTemplate;

		grid.Columns.Add(new GridViewDataColumn
		{
			CellTemplate = template0,
			UniqueName = "Activate"
		});

		GridViewColumn miusraNameColumn = CreateMiusraNameColumn();
		miusraNameColumn.IsResizable = true;
		DataTemplate? template1 = FindResource("ColumnShowDetailMeasure") as DataTemplate;
		grid.Columns.Add(miusraNameColumn);

		grid.Columns.Add(new GridViewDataColumn
		{
			CellTemplate = template1,
			UniqueName = "Show"
		});
	}

	private void InitGeneralMasterColumns(RadGridView grid)
	{
		GridViewColumn expander = new GridViewToggleRowDetailsColumn { UniqueName = "Details" };
		_detailsColWidth = expander.ActualWidth;
		grid.Columns.Add(expander);

		GridViewDataColumn miusraTypeColumn = new()
		{
			Header = Utility.LoadString("MeasureTypeLabel"),
			UniqueName = "Type",
			DataMemberBinding = new Binding
			{
				Path = new PropertyPath("TypeDescription")
			},
			Width = WIDTH_FIRSTCOL,
			IsSortable = false
		};

		grid.Columns.Add(miusraTypeColumn);
	}

	private GridViewDataColumn CreateMiusraNameColumn()
	{
		// With a zero expander width this is 143 + 0 - 72 - 4 = 67.
		GridViewDataColumn col = new()
		{
			Header = "",
			UniqueName = "Misura",
			DataMemberBinding = new Binding
			{
				Path = new PropertyPath("Header")
			},
			Width = WIDTH_FIRSTCOL + _detailsColWidth - 2 * ACTIVATE_COL_WIDTH - 4,
			CellStyle = new Style
			{
				TargetType = typeof(GridViewCell),
				Setters =
				{
					new Setter
					{
						Property = FontWeightProperty,
						Value = FontWeights.Bold
					}
				}
			}
		};
		return col;
	}

	/// <summary>
	/// Does nothing without a column, an AnalisiNavigationItem context or an active partition.
	/// Otherwise it clears every column, then paints this one coral.
	/// </summary>
	private void SelectColumn(RadGridView grid, GridViewColumn column)
	{
		if (column == null)
			return;

		if (DataContext is not AnalisiNavigationItem analisiVM)
			return;

		if (analisiVM.MainVM.PartitionAttiva?.Partition is null) return;
		if (grid == null) return;

		// Deseleziona tutte le colonne
		DeselectAllColumns(grid);
		// Seleziona la colonna
		column.Background = new SolidColorBrush(Colors.Coral);
	}

	/// <summary>
	/// For every column, hides any Image inside a header that is a DependencyObject and sets the
	/// background to transparent.
	/// </summary>
	private void DeselectAllColumns(RadGridView grid)
	{
		foreach (GridViewColumn c in grid.Columns)
		{
			if (c.Header is DependencyObject)
			{
				Image img = ((DependencyObject)c.Header).ChildrenOfType<Image>().FirstOrDefault();
				if (img != null)
				{
					img.Visibility = Visibility.Collapsed;
				}
			}

			c.Background = new SolidColorBrush(Colors.Transparent);
		}
	}

	/// <summary>
	/// Applies the CustomCellStyleSelector style again to each data cell of the DiffRiceventeFondo
	/// row, if that row is currently realized.
	/// </summary>
	private void SetBackgroundDifference(RadGridView grid)
	{
		if (grid.ItemsSource is IEnumerable<SpectreValue> values)
		{
			//Cerca il valore del riverberato per la differenza con il fondo
			SpectreValue riverberato = values.FirstOrDefault(v => v.Type == LevelsPlotEnum.DiffRiceventeFondo);
			if (riverberato != null)
			{
				GridViewRow row = grid.GetRowForItem(riverberato);
				if (row != null)
				{
					foreach (GridViewCellBase cella in row.Cells)
					{
						if (cella.Column is GridViewDataColumn)
						{
							//Calcola lo style corretto per la cella attuale
							Style style = ((StyleSelector)FindResource("CustomCellStyleSelector")).SelectStyle(riverberato,
								cella);

							cella.Style = style;
						}
					}
				}
			}
		}
	}

	private void SetBackgroundDifference(SpectreValue sv, GridViewRow row)
	{
		// Bands at or above the first threshold get no entry. With the defaults 10/6/0, a value of
		// 8 gives yellow, 5 gives orange and -1 gives red.
		for (int i = 0; i < sv.Values.Keys.Count; i++)
		{
			double banda = sv.Values.Keys.ElementAt(i);
			if (sv.Values[banda] < _sogliaDifferenza1)
			{
				Color c = sv.Values[banda] < _sogliaDifferenza2
					? sv.Values[banda] < _sogliaDifferenzaMin ? Colors.Red : Colors.Orange
					: Colors.Yellow;

				// Any existing entry for the band is removed first, so Add never meets a key that
				// is already there.
				if (sv.CellsBackground.ContainsKey(banda))
				{
					sv.CellsBackground.Remove(banda);
				}

				sv.CellsBackground.Add(banda, new SolidColorBrush(c));
			}
		}
	}

	/// <summary>
	/// Stores the grid for OnBandSelectedChanged and binds ItemsSource through the partition id, so
	/// the rows follow that partition's TableAggregateValues.
	/// </summary>
	private void GridMisure_Loaded(object sender, RoutedEventArgs e)
	{
		if (sender is not RadGridView grid) return;

		if (DataContext is not AnalisiNavigationItem analisiVM) return;

		if (analisiVM.MainVM.PartitionAttiva?.Partition is null) return;
		if (analisiVM.MainVM.Partitions.ContainsKey(analisiVM.MainVM.PartitionAttiva.Partition.Id))
		{
			_gridMisure = grid;
			string partitionId = analisiVM.MainVM.PartitionAttiva.Partition.Id;
			grid.SetBinding(DataControl.ItemsSourceProperty,
				new Binding($"MainVM.Partitions[{partitionId}].Levels.Table.TableAggregateValues"));

			// The table calls this with a partition VM; the columns are rebuilt for it and the
			// grid is rebound.
			analisiVM.MainVM.PartitionAttiva.Levels.Table.RefreshAction = partitionAttiva =>
			{
				InitColumns(grid, partitionAttiva);
				grid.Rebind();
			};

			InitColumns(grid, analisiVM.MainVM.PartitionAttiva);

			// handledEventsToo is true, so header clicks that the grid already marks as handled
			// still reach OnMouseLeftButtonDown.
			grid.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown),
				true);
		}
	}

	private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (sender is not LevelsTableControl table) return;

		if (DataContext is not AnalisiNavigationItem analisiVM) return;

		if (analisiVM.MainVM.PartitionAttiva?.Partition is null) return;

		if (analisiVM.MainVM.Partitions.ContainsKey(analisiVM.MainVM.PartitionAttiva.Partition.Id))
		{
			// Without a Normativa, the thresholds keep their previous values and neither binding
			// is set.
			if (analisiVM.MainVM.PartitionAttiva.Partition.Normativa is null) return;

			_sogliaDifferenza1 = analisiVM.MainVM.PartitionAttiva.Partition.Normativa.SogliaDifferenza1;
			_sogliaDifferenza2 = analisiVM.MainVM.PartitionAttiva.Partition.Normativa.SogliaDifferenza2;
			_sogliaDifferenzaMin = analisiVM.MainVM.PartitionAttiva.Partition.Normativa.SogliaDifferenzaMin;

			string partitionId = analisiVM.MainVM.PartitionAttiva.Partition.Id;
			// TwoWay, so the view model drives the highlight through BandSelected and receives any
			// value set on the control.
			table.SetBinding(BandSelectedProperty, new Binding
			{
				Path = new PropertyPath(
					$"MainVM.Partitions[{partitionId}].Levels.Table.BandSelected"),
				Mode = BindingMode.TwoWay
			});

			SetBinding(OnRebindingProperty, new Binding
			{
				Path = new PropertyPath(
					$"MainVM.Partitions[{partitionId}].Levels.Table.OnRebinding"),
				Mode = BindingMode.TwoWay
			});
		}
	}

	private void GridDetail_Loaded(object sender, RoutedEventArgs e)
	{
		if (sender is not RadGridView gridDetail)
			return;

		if (DataContext is not AnalisiNavigationItem analisiVM) return;

		if (analisiVM.MainVM.PartitionAttiva is null)
			return;

		// Each detail grid that loads replaces this reference, so width syncing targets the detail
		// grid that loaded last.
		_gridDetail = gridDetail;
		InitColumns(gridDetail, analisiVM.MainVM.PartitionAttiva, false);
	}

	private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		// Walks up from the clicked element to a header cell; clicks on data cells give null and
		// are ignored.
		GridViewColumn column = (e.OriginalSource as FrameworkElement)?.ParentOfType<GridViewHeaderCell>()?.Column;

		if (column is not null && sender is RadGridView)
		{
			if (DataContext is not AnalisiNavigationItem analisiVM) return;

			if (analisiVM.MainVM.PartitionAttiva is null)
				return;

			//Controlla se è presente un cursore verticale
			if (analisiVM.MainVM.TabCursori.VerticalNsCursors.Count > 0)
			{
				// Only band columns carry a BandWithName tag, so clicks on the Details or Type
				// headers do not move the cursor.
				if (column.Tag is BandWithName band)
				{
					//Sposta il cursore
					analisiVM.MainVM.TabCursori.VerticalNsCursors[0].PositionXD = band.Band;
				}
			}
		}
	}

	private void ActivateButton_Loaded(object sender, RoutedEventArgs e)
	{
		if (sender is not RadToggleButton activateButton) return;

		// Binds to the row item's Active flag, two-way, so the toggle edits the row.
		activateButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
		{
			Path = new PropertyPath("Active"),
			Mode = BindingMode.TwoWay
		});

		activateButton.SetBinding(ToolTipProperty,
			new Binding { Path = new PropertyPath("ActiveTooltip") });
	}

	private void ShowButton_Loaded(object sender, RoutedEventArgs e)
	{
		if (sender is not RadToggleButton showButton) return;

		showButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
		{
			Path = new PropertyPath("Show"),
			Mode = BindingMode.TwoWay
		});

		showButton.SetBinding(ToolTipProperty,
			new Binding { Path = new PropertyPath("ShowTooltip") });

		// Show can be toggled only while the row is Active.
		showButton.SetBinding(IsEnabledProperty, new Binding { Path = new PropertyPath("Active") });
	}

	private void GridMisure_DataLoaded(object sender, EventArgs e)
	{
		//Devo aprire le righe che erano aperte prima
		if (_expandedRowIds.Count > 0)
		{
			if (sender is RadGridView grid)
			{
				foreach (string id in _expandedRowIds)
				{
					if (grid.Items.Cast<SpectreValue>().FirstOrDefault(sv => sv.Id == id) is { })
					{
						grid.ChildrenOfType<GridViewRow>();
					}
				}
			}
		}
	}

	private void GridMisure_RowDetailsVisibilityChanged(object sender, GridViewRowDetailsEventArgs e)
	{
		// The second if is the body of the first, so nothing is recorded during a rebind. The
		// Contains check keeps ids unique.
		if (!OnRebinding)
		if (e.Row.Item is SpectreValue sv)
		{
			//Mi segno la visibilità dei dettagli
			if (e.Visibility == Visibility.Visible)
			{
				if (!_expandedRowIds.Contains(sv.Id))
				{
					_expandedRowIds.Add(sv.Id);
				}
			}
			else
			{
				_expandedRowIds.Remove(sv.Id);
			}
		}
	}

	/// <summary>
	/// Il colore delle righe va gestito via codice,
	/// lascio comunque questa definizione in XAML per ricordarmelo
	/// </summary>
	private void GridMisure_RowLoaded(object sender, RowLoadedEventArgs e)
	{
		if (e.Row.Item is SpectreValue sv)
		{
			if (sender is RadGridView grid)
			{
				if (grid.GetRowForItem(sv) is { } row)
				{
					//Apro la riga, in caso ci fosse una valore precedentemente aperta
					if (_expandedRowIds.Contains(sv.Id))
					{
						row.DetailsVisibility = Visibility.Visible;
					}
					else
					{
						//Qui metto i colori delle righe per le differenze tra i livelli
						switch (sv.Type)
						{
							case LevelsPlotEnum.DiffRiceventeFondo:
								SetBackgroundDifference(sv, row);
								break;
						}
					}
				}
			}
		}
	}

	private void GridMisure_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
	{
		if (sender is RadGridView && _gridDetail is not null)
		{
			for (int i = 0; i < _gridDetail.Columns.Count; i++)
			{
				// Pairs columns by UniqueName and applies the new width to the first detail column
				// that matches.
				if (_gridDetail.Columns[i].UniqueName == e.Column.UniqueName)
				{
					_gridDetail.Columns[i].Width = e.NewWidth;
					break;
				}
			}
		}
	}
}
