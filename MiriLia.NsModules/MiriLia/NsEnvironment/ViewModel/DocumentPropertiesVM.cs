/*
 * Holds an editable copy of a document's properties for the properties dialog. The constructor
 * copies each value from the document into a field, and the properties expose those fields with
 * change notification. Only the name is compared with the document and written back by Apply. The
 * other fields are never copied back to the document.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Data;
using MiriLia.NsModules.Legacy;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsEnvironment.ViewModel
{
	public class DocumentPropertiesVM : ViewModelBase
	{
		private readonly NsDocument _document;

		private string _name = string.Empty;
		private string _file = string.Empty;
		private string _workspace = string.Empty;
		private string _originalPath = string.Empty;
		private string _fonoSN = string.Empty;
		private DateTime _recordTime;
		private IntervalloDateTime _intervallo;
		private string _metadataString = string.Empty;
		private int _measureCount;
		private int _markerCount;

		private string _documentId = string.Empty;
		private string _note = string.Empty;
		private string _measurementType = string.Empty;
		private RadObservableCollection<StrumentoMisurazione> _strumentazione = new RadObservableCollection<StrumentoMisurazione>();

		public DocumentPropertiesVM(NsDocument document)
		{
			_document = document ?? throw new ArgumentNullException(nameof(document));

			_name = document.Name;
			_file = document.File;
			_workspace = document.Workspace;
			_originalPath = document.OriginalPath;
			_fonoSN = document.FonoSN;
			_recordTime = document.RecordTime;
			_intervallo = document.Intervallo;
			_metadataString = document.MetadataString;
			// A null measure or marker list counts as zero rather than failing.
			_measureCount = document.Misure?.Count ?? 0;
			_markerCount = document.Sorgenti?.Count ?? 0;

			_documentId = document.Id;
			_measurementType = document.MeasureType.ToString();
			_note = document.Notes;
			// ToList makes a separate collection, so adding or removing entries here leaves the
			// document's own instrument list unchanged.
			Strumentazione = new RadObservableCollection<StrumentoMisurazione>(_document.Strumenti.ToList());
		}

		/// <summary>
		/// Compares the trimmed edited name with the stored name. For example, stored "Run1" and
		/// edited "Run1 " trim to the same value, so nothing counts as modified. A null edited name
		/// counts as modified unless the stored name is also null.
		/// </summary>
		public bool IsModifed => _document.Name != Name?.Trim();

		/// <summary>
		/// Builds a new list on every read, with a new Misura created from each of the document's
		/// measures. A null or empty ponderation is shown as "Z".
		/// </summary>
		public List<Misura> Misure
		=> _document.Misure
					.Select(m => new Misura(m)
							{
								Metadata = { ponderation = string.IsNullOrEmpty(m.Metadata.ponderation) ? "Z" : m.Metadata.ponderation }
							})
					.ToList() ?? new List<Misura>();

		public string Name
		{
			get => _name;
			set
			{
				_name = value;
				OnPropertyChanged(nameof(Name));
				// CanAccept is derived from Name, so bindings to it have to be told to re-evaluate
				// whenever the name changes.
				OnPropertyChanged(nameof(CanAccept));
			}
		}

		public string File
		{
			get => _file;
			set
			{
				_file = value;
				OnPropertyChanged(nameof(File));
			}
		}

		public string Workspace
		{
			get => _workspace;
			set
			{
				_workspace = value;
				OnPropertyChanged(nameof(Workspace));
			}
		}

		public string OriginalPath
		{
			get => _originalPath;
			set
			{
				_originalPath = value;
				OnPropertyChanged(nameof(OriginalPath));
			}
		}

		public string FonoSN
		{
			get => _fonoSN;
			set
			{
				_fonoSN = value;
				OnPropertyChanged(nameof(FonoSN));
			}
		}

		public DateTime RecordTime
		{
			get => _recordTime;
			set
			{
				_recordTime = value;
				OnPropertyChanged(nameof(RecordTime));
			}
		}

		public IntervalloDateTime Intervallo
		{
			get => _intervallo;
			set
			{
				_intervallo = value;
				OnPropertyChanged(nameof(Intervallo));
			}
		}

		public string MetadataString
		{
			get => _metadataString;
			set
			{
				_metadataString = value;
				OnPropertyChanged(nameof(MetadataString));
			}
		}

		public int MeasureCount
		{
			get => _measureCount;
			set
			{
				_measureCount = value;
				OnPropertyChanged(nameof(MeasureCount));
			}
		}

		public int MarkerCount
		{
			get => _markerCount;
			set
			{
				_markerCount = value;
				OnPropertyChanged(nameof(MarkerCount));
			}
		}

		public string DocumentId
		{
			get => _documentId;
			set
			{
				_documentId = value;
				OnPropertyChanged(nameof(DocumentId));
			}
		}

		public string Note
		{
			get => _note;
			set
			{
				_note = value;
				OnPropertyChanged(nameof(Note));
			}
		}

		public string MeasurementType
		{
			get => _measurementType;
			set
			{
				_measurementType = value;
				OnPropertyChanged(nameof(MeasurementType));
			}
		}

		public RadObservableCollection<StrumentoMisurazione> Strumentazione
		{
			get => _strumentazione;
			set
			{
				_strumentazione = value;
				OnPropertyChanged(nameof(Strumentazione));
			}
		}

		/// <summary>
		/// Accepting is allowed only when the trimmed name differs from the document's name.
		/// </summary>
		public bool CanAccept => IsModifed;

		public void Apply()
		{
			if(IsModifed)
			{
				// The null fallback stores an empty string rather than null when the edited name
				// is null.
				_document.Name = Name?.Trim() ?? string.Empty;
			}
		}
	}
}
