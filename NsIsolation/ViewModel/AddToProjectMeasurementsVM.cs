using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    /// <summary>
    /// The spectrum of the spectral histogram (the energy mean over the cursors' range) as a new
    /// average measurement of the project, and the measurement position of the building it goes to;
    /// ProjectVM.AddMeasurement adds it.
    /// </summary>
    public class AddToProjectMeasurementsVM : ViewModelBase
    {
        private IBuildingElement _selectedElement;

        public AddToProjectMeasurementsVM(IsolationMainVM mainVM, SpectralHistogramVM histogramVM)
        {
            Source = histogramVM.MeasureDoc;
            Bands = histogramVM.Bands.ToList();
            var range = mainVM.TabCursori?.CursorRange;
            // The bars show the spectrum at the cursor: the range's spectra of the measurement are averaged here.
            var spettri = range != null ? mainVM.CurrentProject?.NsDocs.SelectMany(d => d.Misure).FirstOrDefault(m => m.Metadata == Source)?.MainTimeHistory?.Filtra(range) : null;
            Values = spettri?.Count > 0 ? Bands.Select((b, i) => spettri.GetValuesAt(i).MediadB()).ToArray() : histogramVM.BarValues.ToArray();
            Start = range?.Start ?? DateTime.Now;
            Period = range != null ? (range.End - range.Start).TotalMilliseconds : Source?.period ?? 0;
            Name = $"{Source?.Label()} {Start:HH:mm:ss}".Trim();
            var building = mainVM.ProjectVM.CurrentProject?.Building;
            var partitions = building != null ? Building.GetAllPartitions(building.Apartments) : Enumerable.Empty<BuildingPartition>();
            var equipments = building != null ? Building.GetAllEquipments(building.Apartments) : Enumerable.Empty<BuildingEquipment>();
            Elements = partitions.SelectMany(p => p.Posizioni).SelectMany(sp => sp.Misure)
                .Select(mp => new KeyValuePair<string, IBuildingElement>($"{mp.GetPath(" / ")} / {mp.MeasureType}", mp))
                .Concat(equipments.SelectMany(be => be.Misure)
                    .Select(mi => new KeyValuePair<string, IBuildingElement>($"{mi.GetPath(" / ")} / {mi.Id}", mi))).ToList();
        }

        /// <summary>The measurement the spectrum was taken from.</summary>
        public OctaveMeasureDoc Source { get; }

        public string Name { get; set; }

        public List<double> Bands { get; }

        /// <summary>The level of each band.</summary>
        public double[] Values { get; }

        public DateTime Start { get; }

        /// <summary>The span averaged, in ms.</summary>
        public double Period { get; }

        /// <summary>The measurement positions of the partitions and the equipment's measurement slots, by their path.</summary>
        public List<KeyValuePair<string, IBuildingElement>> Elements { get; }

        public IBuildingElement SelectedElement { get => _selectedElement; set { _selectedElement = value; OnPropertyChanged(nameof(SelectedElement)); OnPropertyChanged(nameof(CanAccept)); } }

        public bool CanAccept => SelectedElement != null && Values.Length > 0;

        /// <summary>The average spectrum as a measurement, with the weighting and time constant of its source.</summary>
        public OctaveMeasureDoc GetOctaveMeasureDoc() =>
            new OctaveMeasureDoc(OctaveMeasureDoc.SetLabel(Source?.ponderation, Bands.Count > 8, Source?.spectreAverageWeight, "AVG"),
                Source?.ponderation, Period, "AVG", Source?.spectreAverageWeight, new List<double>(Bands), Name);

        /// <summary>The one record of the measurement: the levels at the start of the span.</summary>
        public TimeHistory GetTimeHistory() => new TimeHistory { Timestamps = [Start], Values = [Values.ToArray()], Period = Period };
    }
}
