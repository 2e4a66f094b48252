/*
 * Builds the list of candidate measurement documents for a BuildingEquipment or a MisureImpianto,
 * preselects the ones already assigned to it, and reports whether the user's selection has
 * changed. FiltraMisure fills Misurazioni either with compatible documents from
 * GetFilteredMisurazioni or with every project document. Assigning Misurazioni also rebuilds
 * FilteredSoundSessions when the element is a MisureImpianto with Id 3 or 2. SelectMisurazioni
 * matches the element's stored measures against those lists, pushes the matches through the
 * SelectDocuments and SelectSessions callbacks, and stores their document ids as a snapshot.
 * CanAccept, GetNewMeasurements and the summary text compare SelectedMeasurements against that
 * snapshot, and SetOldSelected refreshes it.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.ViewModel;

public class LoadedMeasurementsForEquipmentsVM : LoadedMeasurementsVM
{
    /// <summary>
    /// Invoked from SelectMisurazioniMI to push preselected documents to the view. Callers can only
    /// assign it after the constructor returns, so the constructor's own selection pass records the
    /// snapshot without notifying anyone. RefreshSelectedElements repeats the pass once the
    /// callback is set.
    /// </summary>
    public Action<IEnumerable<NsDocument>>? SelectDocuments { get; set; }
    /// <summary>
    /// Invoked with the sessions in FilteredSoundSessions whose Id matches a measure already stored
    /// on the MisureImpianto. It is only called when FilteredSoundSessions is not empty.
    /// </summary>
    public Action<IEnumerable<NsMisuraViewWithType>>? SelectSessions { get; set; }
    
    /// <summary>
    /// Ids of the documents assigned when the element was loaded or last accepted. CanAccept and
    /// GetNewMeasurements measure changes against this snapshot.
    /// </summary>
    private List<string> _oldSelectedDocumentsId = new();

    public LoadedMeasurementsForEquipmentsVM(
        IsolationMainVM mainVM,
        IBuildingElement elementSelected) : base(mainVM, elementSelected)
    {
        if (mainVM.CurrentProject != null)
        {
            // Misurazioni must be filled before SelectMisurazioni runs, because preselection
            // matches stored measures by name against this list and against the sessions its
            // setter builds.
            Misurazioni = new RadObservableCollection<NsDocument>(GetFilteredMisurazioni());
        }

        SelectMisurazioni(elementSelected);
    }

    private RadObservableCollection<NsDocument> _misurazioni = new RadObservableCollection<NsDocument>();
    public RadObservableCollection<NsDocument> Misurazioni
    {
        get => _misurazioni;
        set
        {
            _misurazioni = value;
            OnPropertyChanged(nameof(Misurazioni));
            if (ProjectElementSelected is MisureImpianto mi)
            {
                // Id 3 maps to SoundSession and Id 2 maps to Reverberation. For any other Id, or
                // for a BuildingEquipment, FilteredSoundSessions is not rebuilt and keeps its
                // previous contents.
                if (mi.Id != null && (mi.Id == 3 || mi.Id == 2))
                {
                    var misuraViews = new List<NsMisuraView>();
                    var mType = mi.Id == 3 ? MeasureType.SoundSession : MeasureType.Reverberation;
                    // Each document adds only those measures whose octave spectrum the building
                    // accepts for the chosen measure type, so one document can add several session
                    // rows or none.
                    foreach (var document in _misurazioni)
                    {
                        misuraViews.AddRange(GetMisuraView(document, mType));
                    }
                    FilteredSoundSessions = new QueryableCollectionView(misuraViews);
                }
            }
        }
    }

    public override string AssegnamentoSummary
    {
        get
        {
            string summary = base.AssegnamentoSummary;
            var activeDocs = GetActiveSelectedDocs();
            // The base summary is replaced only when the element is a BuildingEquipment or a
            // MisureImpianto. Any other element keeps base.AssegnamentoSummary.
            if (activeDocs != null)
            {
                if (ProjectElementSelected is BuildingEquipment be)
                    summary =  AssegnamentoEquipment(be, activeDocs);
                else if (ProjectElementSelected is MisureImpianto mi)
                    summary =  AssegnamentoMisuraImpianto(mi, activeDocs);
            }

            return summary;
        }
    }

    public override bool CanAccept
    {
        get
        {
            bool baseCanAccept = base.CanAccept;
            if (baseCanAccept)
            {
                List<NsDocument> activeDocs = GetActiveSelectedDocs();
                // Accept is enabled only when the base allows it and the set of selected document
                // ids differs from the snapshot in either direction. Example: snapshot {A,B} and
                // selection {A} gives B in the snapshot but not the selection, so this is true.
                // Reselecting {A,B} in any order gives false.
                if (activeDocs != null)
                    baseCanAccept = activeDocs.Select(d => d.Id).Except(_oldSelectedDocumentsId).Any() ||
                                    _oldSelectedDocumentsId.Except(activeDocs.Select(d => d.Id)).Any();
            }

            return baseCanAccept;
        }
    }

    /// <summary>
    /// Reapplies the preselection and resets the snapshot to the element's stored measures, which
    /// discards any difference the user has made.
    /// </summary>
    public void RefreshSelectedElements()
    {
        if (ProjectElementSelected != null)
            SelectMisurazioni(ProjectElementSelected);
    }

    public List<NsDocument> GetActiveSelectedDocs()
    {
        // Measurements without a document are dropped, and a document is listed once even if
        // several of its measures are selected.
        return SelectedMeasurements.Where(m => m.Misura.Document != null).Select(m => m.Misura.Document).Distinct().ToList();
    }

    private IEnumerable<NsMisuraView> GetMisuraView(NsDocument doc, MeasureType mType)
    {
        List<NsMisuraView> misuraViews = new List<NsMisuraView>();
        if (MainVM?.CurrentProject?.Building != null)
        {
            // Only measures with OctaveMeasureDoc metadata are considered. The compatibility test
            // depends on mType: the reverberation check for Reverberation, and the equipment check
            // for everything else. The no-op callback passed to each view means selection changes
            // on these rows trigger nothing here.
            misuraViews = doc.Misure.Where(mi =>
                    mi.Metadata is OctaveMeasureDoc &&
                    (mType == MeasureType.Reverberation
                        ? MainVM.CurrentProject.Building.IsCompatibleSpectreForReverberation((OctaveMeasureDoc)mi.Metadata)
                        : MainVM.CurrentProject.Building.IsCompatibleSpectreForEquipment((OctaveMeasureDoc)mi.Metadata)))
                .Select(mi => new NsMisuraViewWithType(mi, (id, b) => { })).ToList<NsMisuraView>();
        }

        return misuraViews;
    }

    private void SelectMisurazioni(IBuildingElement? elementSelected)
    {
        List<NsDocument> selected = new List<NsDocument>();
        switch (elementSelected)
        {
            case BuildingEquipment be:
                selected = SelectMisurazioniBE(be);
                break;
            case MisureImpianto mi:
                selected = SelectMisurazioniMI(mi);
                break;
            // For any other element type the element is cleared and selected stays empty, so the
            // snapshot becomes empty.
            default:
                ProjectElementSelected = null;
                break;
        }

        if (selected != null)
        {
            _oldSelectedDocumentsId = selected.Select(d => d.Id).ToList();
        }
    }

    /// <summary>
    /// Collects the documents used by the other MisureImpianto entries of the same Impianto,
    /// skipping the entry with mi's Id. Documents are resolved by name in the project list, and
    /// names with no match are skipped. GetReverberationNotTagged uses the result to hide documents
    /// already assigned to a sibling.
    /// </summary>
    private List<NsDocument> GetOuterSelectedDocs(MisureImpianto mi)
    {
        List<NsDocument> docs = new List<NsDocument>();
        foreach (var misureImpianto in mi.Impianto.Misure)
        {
            if (mi.Id != misureImpianto.Id)
            {
                foreach (var m in misureImpianto.Misure)
                {
                    var doc = MainVM?.CurrentProject?.NsDocs.FirstOrDefault(d => d.Name == m.Document?.Name);
                    if (doc != null)
                        docs.Add(doc);
                }
            }
        }

        return docs;
    }
    private List<NsDocument> GetSelectedDocs(MisureImpianto mi)
    {
        List<NsDocument> docs = new List<NsDocument>();
        foreach (var m in mi.Misure)
        {
            // Matching is by document name against the currently filtered Misurazioni. A stored
            // measure whose document has been filtered out therefore does not count as selected.
            var doc = Misurazioni.FirstOrDefault(d => d.Name == m.Document?.Name);
            if (doc != null)
                docs.Add(doc);
        }

        return docs.DistinctBy(d => d.Name).ToList();
    }

    private IEnumerable<NsMisuraViewWithType> GetSelectedSessions(MisureImpianto mi)
    {
        List<NsMisuraViewWithType> sessions = new List<NsMisuraViewWithType>();
        foreach (var m in mi.Misure)
        {
            sessions.AddRange(FilteredSoundSessions.OfType<NsMisuraViewWithType>().Where(rss => rss.Id == m.Id));
        }

        return sessions;
    }

    /// <summary>
    /// A document shared by several MisureImpianto entries of the equipment appears once,
    /// deduplicated by Id.
    /// </summary>
    private List<NsDocument> GetSelectedDocs(BuildingEquipment be)
    {
        List<NsDocument> docs = new List<NsDocument>();
        foreach (var misureImpianto in be.Misure)
        {
            docs.AddRange(GetSelectedDocs(misureImpianto));
        }

        return docs.DistinctBy(d => d.Id).ToList();
    }

    private List<NsDocument> GetSelectedDocs(IBuildingElement be)
    {
        List<NsDocument> docs = new List<NsDocument>();
        switch (be)
        {
            case BuildingEquipment b:
                docs = GetSelectedDocs(b);
                break;
            case MisureImpianto m:
                docs = GetSelectedDocs(m);
                break;
        }

        return docs.DistinctBy(d => d.Id).ToList();
    }

    private List< NsDocument> SelectMisurazioniMI(MisureImpianto mi)
    {
        List<NsDocument> docs = GetSelectedDocs(mi);
        if (docs?.Count > 0)
            SelectDocuments?.Invoke(docs);
        if (FilteredSoundSessions.Count > 0)
        {
            var sessions = GetSelectedSessions(mi);
            SelectSessions?.Invoke(sessions);
        }

        return docs;
    }

    private List<NsDocument> SelectMisurazioniBE(BuildingEquipment be)
    {
        List<NsDocument> selected = new List<NsDocument>();
        // Every MisureImpianto of the equipment is selected in turn, so the callbacks fire once
        // per entry rather than once for the whole equipment.
        for (int i = 0; i < be.Misure.Length; i++)
        {
            List<NsDocument> sel = SelectMisurazioniMI(be.Misure[i]);
            if (sel != null)
                selected.AddRange(sel);
        }

        return selected;
    }

    /// <summary>
    /// Switching ShowOnlyCompatibleMeasurements reassigns Misurazioni, and the setter then rebuilds
    /// FilteredSoundSessions from the new list.
    /// </summary>
    protected override void FiltraMisure()
    {
        if (ShowOnlyCompatibleMeasurements)
        {
            Misurazioni = new RadObservableCollection<NsDocument>(GetFilteredMisurazioni());
        }
        else
        {
            if (MainVM?.CurrentProject != null)
            {
                Misurazioni = new RadObservableCollection<NsDocument>(MainVM.CurrentProject.NsDocs);
            }
        }
    }

    private IEnumerable<NsDocument> GetFilteredMisurazioni()
    {
        if (ProjectElementSelected is BuildingEquipment be)
        {
            return GetFilteredMisurazioniEquipment();
        }
        else
        {
            return GetFilteresMisurazioniForMisura();
        }
    }

    private IEnumerable<NsDocument> GetFilteresMisurazioniForMisura()
    {
        List<NsDocument> docs = new List<NsDocument>();
        if (ProjectElementSelected is MisureImpianto mi)
        {
            // Ids other than 3 and 2 yield an empty list, as does a project with no documents.
            if (mi.Id != null && (mi.Id == 3 || mi.Id == 2))
            {
                if (MainVM?.CurrentProject?.NsDocs.Count > 0)
                {
                    var mType = mi.Id == 3 ? MeasureType.SoundSession : MeasureType.Reverberation;
                    docs = MainVM.CurrentProject.NsDocs.Where(doc => doc.MeasureType == mType).ToList();
                    // When no project document is tagged Reverberation, the code falls back to
                    // untagged documents whose spectra could be reverberation.
                    if (!docs.Any() && mType == MeasureType.Reverberation)
                        docs = GetReverberationNotTagged(mi).ToList();
                }
            }
        }

        return docs;
    }

    private IEnumerable<NsDocument> GetReverberationNotTagged(MisureImpianto mi)
    {
        List<NsDocument> docs = new List<NsDocument>();
        var outerDocs = GetOuterSelectedDocs(mi);
        if (MainVM?.CurrentProject != null)
        {
            foreach (var s in MainVM.CurrentProject.NsDocs
                         .SelectMany(doc => doc.Misure)
                         .Where(m => m.Metadata is OctaveMeasureDoc)
                         .Select(m => (m.Metadata as OctaveMeasureDoc)!))
            {
                if (s.CouldBeReverberation)
                {
                    if (MainVM.CurrentProject.Building?.IsCompatibleSpectreForReverberation(s) == true)
                    {
                        // The owning document is looked up by measure id. A document with several
                        // qualifying measures is added only once.
                        var doc = MainVM.CurrentProject.NsDocs.FirstOrDefault(e =>
                            e.Misure.Any(m => m.Id == s.Id));
                        if (doc != null)
                        {
                            if (doc.MeasureType == MeasureType.ASTM || doc.MeasureType == MeasureType.Reverberation)
                            {
                                // MeasureTypeForEquipment is combined with |= elsewhere, so a
                                // document marked Fast|Reverberation is not equal to Fast and
                                // passes. Only a document marked purely Fast is excluded.
                                if (doc.MeasureTypeForEquipment != TypeForEquipment.Fast)
                                {
                                    // This check also skips documents already listed by a sibling
                                    // entry or by an earlier qualifying measure.
                                    if (!outerDocs.Any(d => d.Id == doc.Id) && !docs.Contains(doc))
                                        docs.Add(doc);
                                }
                            }
                        }
                    }
                }
            }
        }

        return docs;
    }

    private IEnumerable<NsDocument> GetFilteredMisurazioniEquipment()
    {
        // This writes MeasureTypeForEquipment on the project's documents as it goes. Documents
        // that match neither branch keep whatever value they already had, and the summaries later
        // read these values.
        List<NsDocument> docs = new List<NsDocument>();

        if (MainVM?.CurrentProject != null)
        {
            foreach (var doc in MainVM.CurrentProject.NsDocs)
            {
                var misureAsOctave = doc.Misure.Where(m => m.Metadata is OctaveMeasureDoc)
                    .Select(m => m.Metadata as OctaveMeasureDoc);
                // A document is taken as an equipment recording only when it has a
                // FAST measure, a SLOW measure and at least one Leq
                // measure, is not a sound session or reverberation document, and has at least one
                // octave spectrum compatible with the building. Otherwise it falls through to the
                // reverberation check below.
                if (doc.Misure.Any(m => m.Metadata.IsFast))
                {
                    if (doc.Misure.Any(m => m.Metadata.IsSlow))
                    {
                        if (doc.Misure.Any(m => m.IsLeq()))
                        {
                            if (doc.MeasureType != MeasureType.SoundSession &&
                                doc.MeasureType != MeasureType.Reverberation)
                            {
                                if (misureAsOctave.Any(omd =>
                                        omd != null && (MainVM.CurrentProject.Building
                                                            ?.IsCompatibleSpectreForEquipment(omd) ?? false)))
                                {
                                    // Example: a document with FAST, SLOW and Leq measures and a
                                    // compatible spectrum, where one spectrum could be
                                    // reverberation, ends as Fast|Reverberation. The reverberation
                                    // flag here is set without the building's reverberation
                                    // compatibility check.
                                    doc.MeasureTypeForEquipment = TypeForEquipment.Fast;
                                    if (misureAsOctave.Any(omd => omd?.CouldBeReverberation ?? false))
                                        doc.MeasureTypeForEquipment |= TypeForEquipment.Reverberation;
                                    docs.Add(doc);
                                    // continue keeps an equipment document from being re-marked as
                                    // plain Reverberation by the check below.
                                    continue;
                                }
                            }
                        }
                    }
                }
                // The SoundSession exclusion sits inside the lambda and applies only to the
                // spectrum test. A document typed Reverberation is always taken.
                if (doc.MeasureType == MeasureType.Reverberation ||
                    misureAsOctave.Any(omd =>
                        omd?.CouldBeReverberation == true && (MainVM.CurrentProject.Building
                                                                  ?.IsCompatibleSpectreForReverberation(omd) ?? false) && 
                                                             doc.MeasureType != MeasureType.SoundSession))
                {
                    doc.MeasureTypeForEquipment = TypeForEquipment.Reverberation;
                    docs.Add(doc);
                }
            }
        }

        return docs;
    }

    protected override bool UsefulProjectElement()
    {
        // Only BuildingEquipment and MisureImpianto are handled by this view model's selection and
        // summary logic.
        return _projectElementSelected is BuildingEquipment or MisureImpianto;
    }

    private string AssegnamentoMisuraImpianto(MisureImpianto mi, List<NsDocument> docs)
    {
        StringBuilder sb = new StringBuilder();
        var path = mi.GetPath() ?? "";
        foreach (var d in docs)
        {
            // Documents still marked None are left out. If none remain, the "not allowed" resource
            // text is returned instead of an empty string.
            if (d.MeasureTypeForEquipment != TypeForEquipment.None)
            {
                var name = d.Name ?? "";
                var doc = Utility.LoadString("SetMisuraImpiantoSummary");
                // The resource string receives the document name, the type label and the element
                // path as format arguments 0, 1 and 2.
                sb.AppendLine(string.Format(doc, name, d.MeasureTypeForEquipmentLabel, path));
            }
        }

        if (sb.Length != 0)
            return sb.ToString();
        return Utility.LoadString("SetMisuraNotAllowedSummary");
    }

    private string AssegnamentoEquipment(BuildingEquipment be, List<NsDocument> docs)
    {
        StringBuilder sb = new StringBuilder();
        if (docs != null)
        {
            var path = be.GetPath() ?? "";
            foreach (var d in docs)
            {
                if (d.MeasureTypeForEquipment != TypeForEquipment.None)
                {
                    var name = d.Name ?? "";
                    var doc = Utility.LoadString("SetEquipmentSummary");
                    sb.AppendLine(string.Format(doc, name, d.MeasureTypeForEquipmentLabel, path));
                }
            }
        }

        if (sb.Length != 0)
            return sb.ToString();
        return Utility.LoadString("SetMisuraNotAllowedSummary");
    }

    protected override IEnumerable<NsMisuraViewWithType> GetNewMeasurements()
    {
        // Measurements whose document has no id are excluded. Any other measurement counts as new
        // only when its document was not part of the snapshot.
        return SelectedMeasurements.Where(m =>
            m.Misura.Document?.Id != null && !_oldSelectedDocumentsId.Contains(m.Misura.Document.Id ?? string.Empty));
    }

    protected override void SetOldSelected()
    {
        // After the snapshot is replaced, CanAccept evaluates to false until the selection changes
        // again, so the view is notified to re-query it.
        _oldSelectedDocumentsId = GetActiveSelectedDocs()?.Select(d => d.Id).ToList() ?? new List<string>();
        OnPropertyChanged(nameof(CanAccept));
    }
}
