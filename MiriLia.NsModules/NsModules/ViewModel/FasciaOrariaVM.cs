/*
 * Edits a single time band. The constructor either copies the fields of an existing FasciaOraria
 * or, for a new band, proposes a Start and End from the bands already present. Every setter raises
 * its own change notification, and Name, Start and End also notify CanAccept. The FasciaOraria
 * property builds a new object from the current values on each read.
 */
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MiriLia.NsModules.ViewModel
{
    public class FasciaOrariaVM : MiriLia.NsUtility.ViewModelBase
    {
        #region .ctor
        public FasciaOrariaVM(MainWindowViewModel mainVM, List<FasciaOraria>? fascePresenti, bool isReadOnly, FasciaOraria? fascia)
        {
            MainVM = mainVM;
            if (fascia is not null)
            {
                Name = fascia.Name;
                Start = fascia.Start;
                End = fascia.End;
                ModificatoreLden = fascia.LdenModifier;
                ModificatoreLdenLabel = fascia.LdenModifierLabel;
                WeekDays = fascia.WeekDays;
                // The band's LimitiDiLegge is wrapped in a new ObservableCollection, so adding or
                // removing limits here does not change the passed band's list.
                LimitiDiLegge = new ObservableCollection<LimiteDiLegge>(fascia.LimitiDiLegge.Copy());
            }
            else if (fascePresenti?.Count > 0)
            {
                // For a new band, Start becomes the End of the first band with the largest
                // DayEnd(DateTime.Now), and End becomes the Start of the first band with the
                // earliest Start. For example, a latest end of 22:00 and an earliest start of
                // 06:00 give a proposed band from 22:00 to 06:00. With no band passed and no
                // existing bands, Start and End both stay DateTime.MinValue.
                var latest = fascePresenti.FirstOrDefault(f => f.DayEnd(DateTime.Now) == fascePresenti.Max(a => a.DayEnd(DateTime.Now)));
                Start = latest.End;
                var earliest = fascePresenti.FirstOrDefault(f => f.Start == fascePresenti.Min(a => a.Start));
                End = earliest.Start;
            }

            // IsReadOnly is set after the fields, and CanAccept is false whenever it is true.
            IsReadOnly = isReadOnly;
        }
        #endregion

        #region Public Property

        public MainWindowViewModel MainVM { get; private set; }


        /// <summary>
        /// Start and End are compared as full DateTime values, so a new band whose Start and End
        /// still equal MinValue cannot be accepted until one of them changes.
        /// </summary>
        public bool CanAccept => !string.IsNullOrEmpty(Name) && Start != End && !IsReadOnly;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(CanAccept));
            }
        }

        public DateTime Start
        {
            get => _start;
            set
            {
                _start = value;
                OnPropertyChanged(nameof(Start));
                OnPropertyChanged(nameof(CanAccept));
            }
        }

        public DateTime End
        {
            get => _end;
            set
            {
                _end = value;
                OnPropertyChanged(nameof(End));
                OnPropertyChanged(nameof(CanAccept));
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                _isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public ObservableCollection<LimiteDiLegge> LimitiDiLegge
        {
            get => _limitiDiLegge;
            set
            {
                _limitiDiLegge = value;
                OnPropertyChanged(nameof(LimitiDiLegge));
            }
        }

        public double ModificatoreLden
        {
            get => _modificatoreLden;
            set
            {
                _modificatoreLden = value;
                OnPropertyChanged(nameof(ModificatoreLden));
            }
        }

        public string ModificatoreLdenLabel
        {
            get => _modificatoreLdenLabel;
            set
            {
                _modificatoreLdenLabel = value;
                OnPropertyChanged(nameof(ModificatoreLdenLabel));
            }
        }

        public WeekDays WeekDays
        {
            get => _weekDays;
            set
            {
                _weekDays = value;
                OnPropertyChanged(nameof(WeekDays));
            }
        }

        /// <summary>
        /// Each read returns a new FasciaOraria; ToList makes a new list that holds the same
        /// LimiteDiLegge objects as the collection.
        /// </summary>
        public FasciaOraria FasciaOraria => new FasciaOraria() { Start = Start, End = End, Name = Name, LdenModifier = ModificatoreLden, LdenModifierLabel = ModificatoreLdenLabel, WeekDays = WeekDays, LimitiDiLegge = LimitiDiLegge.ToList() };

        #endregion

        #region Private Property
        private bool _isReadOnly;

        private double _modificatoreLden;
        private string _name = string.Empty;

        private DateTime _start = DateTime.MinValue;

        private DateTime _end = DateTime.MinValue;

        private ObservableCollection<LimiteDiLegge> _limitiDiLegge = new ObservableCollection<LimiteDiLegge>();

        private string _modificatoreLdenLabel = string.Empty;
        /// <summary>
        /// A new band applies to WeekDays.All unless a band is passed in.
        /// </summary>
        private WeekDays _weekDays = WeekDays.All;
        #endregion
    }
}
