using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.View.ScottPlott;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsModules.NsIsolation.ViewModel.Tabulati;
using MiriLia.NsModules.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View;

public partial class ReverbDecayPlotControl : UserControl, IDisposable
{
	private ScottPlotSpectralDecay _plot;

	private CursoriCommands _comandiCursori;

	/// <summary>
	/// Inizializza il componente UI e registra gli eventi di inizializzazione.
	/// </summary>
	public ReverbDecayPlotControl()
	{
		InitializeComponent();

		DataContextChanged += ReverbDecayPlotControl_DataContextChanged;

		// Unloaded disposes the control, and a later Loaded builds a fresh plot and subscribes
		// again.
		Unloaded += (s, e) => Dispose();
	}

	/// <summary>
	/// Rilascia risorse e sottoscrizioni per evitare memory leak.
	/// </summary>
	public void Dispose()
	{
		// The unsubscription sits inside this check, so it runs only while a plot exists; a second
		// Dispose, or one before Loaded, leaves any handler in place.
		if (_plot is not null)
		{
			_plot.Dispose();
			_plot = null;

			if (_comandiCursori is not null)
			{
				_comandiCursori.RiposizionaCursoreAction -= RiposizionaCursore;
			}
		}
	}

	/// <summary>
	/// Imposta i binding dei toggle standard (Globali, Medie, Dettaglio, Qualità)
	/// per una partizione specifica.
	/// </summary>
	/// <param name="id">Identificativo della partizione.</param>
	/// <param name="mainVM">ViewModel principale contenente le partizioni.</param>
	private void SetToolbarBindingPartition(string id, IsolationMainVM mainVM)
	{
		if (mainVM?.Partitions.ContainsKey(id) == true)
		{
			// Bindings resolve against the DataContext, so the path starts at MainVM; the id is
			// inserted into the indexer, so a key not in Partitions would fail to bind, which is
			// why it is checked above.
			ButtonShowGlobals.SetBinding(ToggleButton.IsCheckedProperty, new Binding { Path = new PropertyPath($"MainVM.Partitions[{id}].Reverberation.DecayPlot.ShowRTGlobals") });
			ButtonShowAverage.SetBinding(ToggleButton.IsCheckedProperty, new Binding { Path = new PropertyPath($"MainVM.Partitions[{id}].Reverberation.DecayPlot.ShowRTAverage") });
			ButtonShowDetails.SetBinding(ToggleButton.IsCheckedProperty, new Binding { Path = new PropertyPath($"MainVM.Partitions[{id}].Reverberation.DecayPlot.ShowRTDetail") });
			ButtonShowQualityIndexes.SetBinding(ToggleButton.IsCheckedProperty, new Binding { Path = new PropertyPath($"MainVM.Partitions[{id}].Reverberation.ShowQualityIndexes") });
			// The quality-index toggle is enabled only while the detail curves are shown, since it
			// shares the ShowRTDetail path as its IsEnabled source.
			ButtonShowQualityIndexes.SetBinding(IsEnabledProperty, new Binding { Path = new PropertyPath($"MainVM.Partitions[{id}].Reverberation.DecayPlot.ShowRTDetail") });
		}
	}

	/// <summary>
	/// Imposta i binding dei toggle standard (Globali, Medie, Dettaglio, Qualità)
	/// per un'apparecchiatura specifica.
	/// </summary>
	/// <param name="id">Identificativo dell'apparecchiatura.</param>
	/// <param name="mainVM">ViewModel principale contenente le apparecchiature.</param>
	private void SetToolbarBindingEquipment(string id, IsolationMainVM mainVM)
	{
		if (mainVM?.Equipments.ContainsKey(id) == true)
		{
			ButtonShowGlobals.SetBinding(ToggleButton.IsCheckedProperty, new Binding { Path = new PropertyPath($"MainVM.Equipments[{id}].Reverberation.DecayPlot.ShowRTGlobals") });
			ButtonShowAverage.SetBinding(ToggleButton.IsCheckedProperty, new Binding { Path = new PropertyPath($"MainVM.Equipments[{id}].Reverberation.DecayPlot.ShowRTAverage") });
			ButtonShowDetails.SetBinding(ToggleButton.IsCheckedProperty, new Binding { Path = new PropertyPath($"MainVM.Equipments[{id}].Reverberation.DecayPlot.ShowRTDetail") });
			ButtonShowQualityIndexes.SetBinding(ToggleButton.IsCheckedProperty, new Binding { Path = new PropertyPath($"MainVM.Equipments[{id}].Reverberation.ShowQualityIndexes") });
			ButtonShowQualityIndexes.SetBinding(IsEnabledProperty, new Binding { Path = new PropertyPath($"MainVM.Equipments[{id}].Reverberation.DecayPlot.ShowRTDetail") });
		}
	}

	/// <summary>
	/// Inizializza il grafico e popola i dati non modificabili all'avvio.
	/// </summary>
	private void PlotDecay_Loaded(object sender, RoutedEventArgs e)
	{
		// The plot is built only when an active analysis exists; otherwise _plot stays null and
		// cursor repositioning does nothing.
		if (DataContext is AnalisiNavigationItem analisi && analisi.MainVM.AnalisiAttiva is not null)
		{
			if (analisi?.MainVM?.IsolationCursoriTab is not null)
			{
				ReverbTableVM reverbTable = analisi.MainVM.AnalisiAttiva.Reverberation.TableActive;
				ReverbDecayPlotVM reverbDecayPlot = analisi.MainVM.AnalisiAttiva.Reverberation.DecayPlot;
				_plot = new ScottPlotSpectralDecay(PlotDecay, analisi.MainVM, reverbDecayPlot);
				// Handing the plot to the decay-plot view model lets it redraw the chart after
				// this method returns.
				analisi.MainVM.AnalisiAttiva.Reverberation.DecayPlot.Plot = _plot;
				// The initial spectra are drawn only when the active table has rows; an empty or
				// missing table leaves the plot blank.
				if (reverbTable?.SpectreActiveRow.Count > 0)
				{
					_plot.DrawSpectrals(reverbTable!.SpectreActiveRow.Select(r => r.Value), analisi.MainVM.IsolationCursoriTab.Cursori, true, true);
				}
				_comandiCursori = analisi.MainVM.TabCursori.ComandiCursori;
				// Loaded can fire again each time the control re-enters the visual tree; removing
				// first keeps a single subscription, and removing a handler that was never added
				// does nothing.
				_comandiCursori.RiposizionaCursoreAction -= RiposizionaCursore; // Evita duplicazione iscrizioni
				_comandiCursori.RiposizionaCursoreAction += RiposizionaCursore;
			}
		}
	}

	/// <summary>
	/// Gestisce il riposizionamento richiesto di un cursore reverberation.
	/// </summary>
	/// <param name="cursor">Cursore da riposizionare.</param>
	private void RiposizionaCursore(CursorBase cursor)
	{
		if (_plot is not null)
		{
			// The cursor argument is ignored; every request moves the cursor to the same fixed
			// position.
			_plot.PosizonaCursore(0, 3, true, "", true, true, null);
		}
	}

	/// <summary>
	/// Reagisce al cambiamento del DataContext per impostare i binding dei toggle.
	/// </summary>
	private void ReverbDecayPlotControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (DataContext is AnalisiNavigationItem analisi)
		{
			// A partition takes precedence over an equipment: when both are active, only the
			// partition bindings are set.
			if (analisi.MainVM?.PartitionAttiva is not null)
			{
				SetToolbarBindingPartition(analisi.MainVM.PartitionAttiva.Partition.Id, analisi.MainVM);

				return;
			}

			if (analisi.MainVM?.EquipmentAttivo is not null)
			{
				SetToolbarBindingEquipment(analisi.MainVM.EquipmentAttivo.Equipment.Id, analisi.MainVM);
			}
		}
	}

	/// <summary>
	/// Reagisce al cambiamento del DataContext impostando il binding del comando
	/// di copia bitmap del grafico.
	/// </summary>
	private void ImageExportButton_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (sender is RadButton btnExport)
		{
			if (DataContext is AnalisiNavigationItem analisi)
			{
				// The active partition supplies the copy command; with an equipment active
				// and no partition the equipment's command is used.
				btnExport.Command = analisi.MainVM.PartitionAttiva?.Reverberation.DecayPlot.CopyBitmapCommand
					?? analisi.MainVM.EquipmentAttivo?.Reverberation.DecayPlot.CopyBitmapCommand;
			}
		}
	}
}
