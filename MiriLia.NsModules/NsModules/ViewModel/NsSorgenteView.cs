/*
 * Presents an NsSorgente source as a tree element. Name, Id, colour and interval data are read
 * from the wrapped model. The Maschera, IsChecked, InEdit and Show setters also pass the change on
 * to the main window view model: source association commands, the spectral histogram, the active
 * view, plot highlighting and the results tab. IsChecked has no field of its own; it reads and
 * writes the model's InVista flag. Those setters dereference MainVM, so it must be set before they
 * are used.
 */
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MiriLia.NsModules.ViewModel
{
    public class NsSorgenteView : Model.TreeViewElementBase
	{
		#region Private Field

		bool _show = false;

		#endregion Private Field

		#region Public Constructor

		public NsSorgenteView(NsSorgente src, MainWindowViewModel mainVM)
		{
			MainVM = mainVM;
			Internal = src;
		}

		#endregion Public Constructor

		#region Public Properties

		public NsSorgente Internal { get; private set; }

		public MainWindowViewModel MainVM { get; set; }

		public override string Name
		{
			get
			{
				return Internal.Name; ;
			}

			set
			{
				Internal.Name = value;
			}
		}

		public override string Id
		{
			get
			{
				return Internal.Id;
			}

			set
			{
				Internal.Id = value;
			}
		}

		public Db.Sorgente Sorgente
		{
			get { return Internal.Sorgente; }
			set { Internal.Sorgente = value; }
		}

		public List<IntervalloSorgente> Intervalli
		{
			get
			{
				return Internal?.Intervalli;
			}
		}

        public List<IntervalloSorgente> IntervalliConLivelli
        {
            get
            {
                return Internal?.IntervalliConLivelli;
            }
            set
            {
                Internal.IntervalliConLivelli = value;
            }
        }

        public Color Color
		{
			get
			{
				// While masked, the fixed mask colour replaces the source colour. The setter still
				// stores the real colour, so it shows again once the mask is removed.
				return Maschera ? View.ScottPlotBase.MASCHERACOLOR : Internal.Color;
			}

			set
			{
				Internal.Color = value;
			}
		}

		public Boolean Maschera
		{
			get
			{
				return Sorgente.Maschera;
			}

			set
			{
                // For an element whose Id equals this literal, only MascheraViste runs; the mask
                // flag and the notifications are left alone.
                if (Id != "#CCCCCCC#")
                {
                    // Masking a source also checks it, which can run the association command
                    // through IsChecked.
                    if (value)
                    {
                        IsChecked = true;
                    }

                    // The flag is stored before the histogram and the active view refresh, so both
                    // see the new mask state.
                    Sorgente.Maschera = value;

                    MainVM.Plot?.SpectralHistogramVM?.SetSorgentiDisponibili();

                    MainVM.VistaAttiva?.Refresh();

                    OnPropertyChanged(nameof(Maschera));
                    // Color is notified as well, because its getter depends on Maschera.
                    OnPropertyChanged(nameof(Color));
                }

                MainVM.ComandiGrafici.MascheraViste(Internal, true);
			}
		}

		public Boolean IsChecked
		{
			get
			{
				return InVista;
			}

			set
			{
				if (InVista != value)
				{
					// InVista is updated before the command runs, so the command sees the new
					// state.
					InVista = value;

					// The impulse series is not associated through the command; its visibility is
					// driven by MainVM.ShowImpulse instead.
					if (!IsImpulse)
					{
						MainVM.ComandiSorgenti.AssociaSorgenteCommand.Execute(this);
					}
					else
					{
						MainVM.ShowImpulse = value;
					}

					MainVM.Plot?.SpectralHistogramVM?.SetSorgentiDisponibili();

					OnPropertyChanged(nameof(IsChecked));
				}
			}
		}

		public bool IsImpulse { get; set; } = false;

        /// <summary>
        /// This setter raises only the IsChecked notification and does not run the association
        /// command, so it changes the model state without any side effects on the plot.
        /// </summary>
        public bool InVista
        {
            get { return Internal.InVista; }
            set { Internal.InVista = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public string LocalName
		{
			get
			{
				string name = Name;

				if (IsImpulse)
				{
					name = Configurator.Instance.MainSettings.Language == 0 ? Db.TimeSerie.NAME_SERIE_IMPULSE : Db.TimeSerie.NAME_SERIE_IMPULSE_ENG;
				}

				// The audio check comes after the impulse check, so a source that is both shows
				// the audio name. Language 0 picks the first constant of each pair.
				if (Sorgente.IsAudio)
				{
					name = Configurator.Instance.MainSettings.Language == 0 ? Db.Sorgente.NAME_AUDIO : Db.Sorgente.NAME_AUDIO_ENG;
				}


				return name;
			}
		}

        public bool InEdit
        {
            get { return Internal.InEdit; }
            set { Internal.InEdit = value;
				OnPropertyChanged(nameof(InEdit));
				// The results tab gets the source while it is being edited and null once editing
				// ends.
				MainVM.TabRisultati.SorgentiEdit(Internal.InEdit ? this.Sorgente : null);
			}
        }

        public bool Show
		{
			get { return _show; }

			set
			{
				if (_show != value)
				{
					_show = value;
					OnPropertyChanged(nameof(Show));

					if (_show)
					{
						MainVM.Plot?.ScottPlott?.HilightTimeHistory(this.Internal, false, false,true);
					}
					else
					{
						// When a masked source is hidden, ClearHighlight is not called.
						if (!this.Internal.Maschera)
						{
							MainVM.Plot?.ScottPlott?.ClearHighlight(this.Internal.Id, true);
						}
						
					}
				}
			}
		}
		#endregion Public Properties

		#region Public Methods

		public override string ToString()
		{
			return LocalName;
		}

		public override bool Equals(object obj)
		{
			bool isEqual = base.Equals(obj);

			if (!isEqual && obj != null)
			{
				NsSorgenteView myObj = obj as NsSorgenteView;

				if (myObj != null)
				{
					// Two sources are equal when their Ids and model colours match, so the same
					// source in two colours counts as two different elements.
					isEqual = Id == myObj.Id && Internal.Color == myObj.Internal.Color;
				}
			}
			return isEqual;
		}

		public override Model.TreeViewElementBase FindElementById(string id)
		{
			return Internal.FindElementById(id);
		}

		public override int GetHashCode()
		{
			// Combines the same two values that Equals compares, as text. For example, Id "S1"
			// with ARGB -65536 hashes the string "S1-65536".
			return (Id + Internal.Color.ToArgb().ToString()).GetHashCode();
		}

		public override void SetUnmodified()
		{
			Internal.SetUnmodified();
		}

		#endregion Public Methods

		#region Internal Methods

		internal void SetIdentical(NsSorgente src)
		{
			Internal.SetIdentical(src);

			// Copying state from another source can change InVista, so the check box is refreshed.
			OnPropertyChanged(nameof(IsChecked));
		}

		public void SetLivelliIntervalli(MainWindowViewModel mainVM, NsMisuraView misuraView = null, bool enableLeq = false)
        {
			// Does nothing if there is no wrapped model.
			Internal?.SetLivelliIntervalli(mainVM, misuraView, enableLeq);
        }


		public IntervalloSorgente FindIntervalloByTimestamp(DateTime timestamp)
        {
			return Internal.FindIntervalloByTimestamp(timestamp);
        }

		/// <summary>
		/// This overload passes along an index range to search within, and returns an int rather
		/// than the interval.
		/// </summary>
		public int FindIntervalloByTimestamp(DateTime timestamp, int start, int end)
		{
			return Internal.FindIntervalloByTimestamp(timestamp, start, end);
		}

        #endregion Internal Methods
    }
}
