using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The CSV import dialog: the file and how to read it (Parameters), the columns the file offers
    /// and the rows read with them.
    /// </summary>
    public class ImportCsvVM : ViewModelBase
    {
        public ImportCsvVM() => Parameters.PropertyChanged += (s, e) => OnPropertyChanged("CanAccept");

        public ImportCsvParameters Parameters { get; } = new ImportCsvParameters();

        /// <summary>The file's columns (but the timestamp), named by the header when it has one.</summary>
        public ObservableCollection<AssociazioneColonna> Colonne { get; } = new ObservableCollection<AssociazioneColonna>();

        /// <summary>A file, a period and chosen columns, each among those the file gives with the current settings.</summary>
        public bool CanAccept => File.Exists(Parameters.FileName) && Parameters.Periodo > 0 && Parameters.ColParameters.Count > 0
            && PrimaRiga() is var celle && Parameters.ColParameters.All(c => c.Index < celle.Length && c.Index != Parameters.ColTimeStamp);

        /// <summary>The cells of the file's first row (after FirstRow), split as the settings say.</summary>
        private string[] PrimaRiga() =>
            (File.ReadLines(Parameters.FileName).Skip(Parameters.FirstRow).FirstOrDefault() ?? string.Empty).Split(Parameters.Separator);

        /// <summary>Reads the columns of the file's first row (after FirstRow).</summary>
        public void LeggiColonne()
        {
            Colonne.Clear();
            string[] celle = PrimaRiga();
            for (int i = 0; i < celle.Length; i++)
            {
                if (i != Parameters.ColTimeStamp)
                    Colonne.Add(new AssociazioneColonna(i, Parameters.HasHeader ? celle[i].Trim() : $"Leq{i}(A)"));
            }
            OnPropertyChanged("CanAccept");
        }

        /// <summary>The chosen columns become the parameters to import.</summary>
        public void SetColonneScelte(IEnumerable<AssociazioneColonna> scelte)
        {
            Parameters.ColParameters = scelte.OrderBy(c => c.Index).ToList();
            OnPropertyChanged("CanAccept");
        }

        /// <summary>
        /// The data rows of the file (at most righeMax): each row is its timestamp, then the values of
        /// the parameter columns in order. Without a timestamp column (ColTimeStamp &lt; 0) the row's
        /// time is Start plus the row's index times Periodo (ms), written in TimestampFormat.
        /// </summary>
        public static List<string[]> Import(ImportCsvParameters parameters, int? righeMax)
        {
            var righe = File.ReadLines(parameters.FileName)
                .Skip(parameters.FirstRow + (parameters.HasHeader ? 1 : 0))
                .Where(r => !string.IsNullOrWhiteSpace(r));
            if (righeMax != null)
                righe = righe.Take(righeMax.Value);
            return righe.Select((riga, n) =>
            {
                string[] celle = riga.Split(parameters.Separator);
                string timestamp = parameters.ColTimeStamp >= 0
                    ? celle[parameters.ColTimeStamp].Trim()
                    : parameters.Start.AddMilliseconds(n * parameters.Periodo).ToString(parameters.TimestampFormat);
                return new[] { timestamp }.Concat(parameters.ColParameters.Select(c => celle[c.Index].Trim())).ToArray();
            }).ToList();
        }
    }
}
