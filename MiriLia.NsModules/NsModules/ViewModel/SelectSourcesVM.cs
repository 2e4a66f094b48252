/*
 * Runs a dialog for choosing sources from a list of markers, either to pick one or to merge
 * several into a named group. The constructor fills Elementi from the markers and preselects
 * entries: in merge mode every source whose view is InVista, otherwise the active source. The
 * selection-change handler is attached only when markers is non-null. In merge mode CanAccept also
 * requires a group name that is not blank and not already used by a listed source, and the
 * Raggruppa and NomeRaggruppato setters raise CanAccept so the check is redone.
 */
using MiriLia.NsModules.ResourceDictionaries;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.ViewModel
{
	public class SelectSourcesVM : SelectElementBaseVM<NsSorgente>
	{
		private bool _raggruppa;
		private string _nomeRaggruppato = string.Empty;
		private int _windowHeight = WINDOW_HEIGHT_INITIAL;

		private const int WINDOW_HEIGHT_INITIAL = 300;
		private const int WINDOW_HEIGHT_RAGGRUPPAMENTO = 350;
		public SelectSourcesVM(NsSorgente sorgente, IEnumerable<NsSorgente> markers, IEnumerable<NsSorgenteView> sorgentiDisponibiliView, bool merge) 
		{
			// Merging needs at least two sources and a plain selection needs at least one.
			_minSelectForAccept = merge ? 2 : 1;
			ShowRaggruppa = merge;
		 
			if (markers != null)
			{
				SorgenteAttiva = sorgente;
				Elementi = new RadObservableCollection<NsSorgente>(markers);
				 
				// If no available-source views are passed, nothing is preselected in either mode.
				if (sorgentiDisponibiliView != null && sorgentiDisponibiliView.Count() > 0)
				{
					if (merge)
					{
						foreach (NsSorgenteView sd in sorgentiDisponibiliView)
						{
							// Views are matched to markers by Id, so views with no matching marker
							// are skipped, and the Contains check stops duplicate Ids from adding
							// the same source twice.
							NsSorgente s = Elementi.FirstOrDefault(s => s.Id == sd.Id);
							if (sd.InVista && s != null && !ElementiSelected.Contains(s))
							{
								ElementiSelected.Add(s);
							}
						}
						 
					}
					else
					{
						// With no active source nothing is preselected.
						NsSorgente s = Elementi.FirstOrDefault(s => s == sorgente);
						if (s != null)
						{
							ElementiSelected.Add(s);
						}
					}
				}
				ElementiSelected.CollectionChanged += ElementiSelected_CollectionChanged;
			}
		}

		public override bool CanAccept
		{
			get
			{
				// Example: in merge mode with NomeRaggruppato "A" and a listed source already
				// named "A", this returns false even when the base check passes.
				return base.CanAccept && (!ShowRaggruppa || (!string.IsNullOrWhiteSpace(NomeRaggruppato) && Elementi.FirstOrDefault(s => s.Name == NomeRaggruppato) == null));
			}
		}
		public override string Title => Utility.LoadString("SelectSourcesDialogTitle");

		public override string BindingListLabel => Utility.LoadString("SelectSourcesListLabel");

		public NsSorgente SorgenteAttiva { get; set; }

		public override bool Raggruppa
		{
			get => _raggruppa; set
			{
				_raggruppa = value;
				OnPropertyChanged("Raggruppa");
				WindowHeight = value ? WINDOW_HEIGHT_RAGGRUPPAMENTO : WINDOW_HEIGHT_INITIAL;
				OnPropertyChanged("CanAccept");
			}
		}

		public override bool ShowRaggruppa { get; protected set; }

		public override string NomeRaggruppato
		{
			get => _nomeRaggruppato; set
			{
				_nomeRaggruppato = value;
				OnPropertyChanged("NomeRaggruppato");
				OnPropertyChanged("CanAccept");
			}
		}

		public int WindowHeight { get => _windowHeight; set { _windowHeight = value; OnPropertyChanged("WindowHeight"); } }
	}
}
