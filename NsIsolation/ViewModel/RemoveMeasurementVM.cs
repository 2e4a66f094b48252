/*
 * Lets the user pick sections of the project's measurement documents. Misure wraps the project's
 * NsDocs, and the constructor clears every document's selection. Each checkbox change runs
 * CheckInternalParameterCommand, which updates the document's own state from its sections and
 * re-raises CanAccept. SelectedMeasurments and GetSelectedMeasurementsList then read back every
 * selected document and section pair.
 */
using System.Collections;
using System.Linq.Expressions;
using Telerik.Windows.Data;
using Telerik.Windows.DragDrop;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.ViewModel;

public class RemoveMeasurementVM : ViewModelBase
{
    private IEnumerable<NsMisuraViewWithType> _allMeasures = [];
    private IsolationMainVM _mainVM;
    private RelayCommand? _checkInternalParameterCommand;

    /// <summary>
    /// Starts as a view over an empty list; the constructor replaces it.
    /// </summary>
    private QueryableCollectionView _misure = new(new List<NsDocument>());

    public RemoveMeasurementVM(IsolationMainVM mainVM)
    {
        _mainVM = mainVM;
        // With no current project or no NsDocs the view wraps an empty collection, so CanAccept is
        // false and nothing is selected.
        Misure = new QueryableCollectionView(mainVM.CurrentProject?.NsDocs ?? []);
        ClearSelection();
    }

    /// <summary>
    /// True as soon as one section of any document is selected. For example, two documents with no
    /// ticked sections give false, and one ticked section gives true.
    /// </summary>
    public bool CanAccept => Misure.QueryableSourceCollection.Cast<NsDocument>().Any(doc => doc.CategoryMisure.Sections.Any(s => s.IsSelected));

    public QueryableCollectionView Misure
    {
        get => _misure;
        set
        {
            _misure = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Lazy: each enumeration rescans the documents in source order, so the result reflects the
    /// selection at the moment it is read.
    /// </summary>
    public IEnumerable<(NsDocument, NamedSection)> SelectedMeasurments
    {
        get
        {
            foreach (NsDocument doc in Misure.QueryableSourceCollection.Cast<NsDocument>())
            {
                foreach (var section in doc.CategoryMisure.Sections)
                {
                    if (section.IsSelected)
                    {
                        yield return (doc, section);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One line per selected pair, made of the document name, a dash, and the section name.
    /// </summary>
    public string GetSelectedMeasurementsList()
    {
        var textBuilder = new System.Text.StringBuilder();
        foreach (var (doc, section) in SelectedMeasurments)
        {
            textBuilder.AppendLine($"{doc.Name} - {section.Name}");
        }

        return textBuilder.ToString();
    }

    public RelayCommand CheckInternalParameterCommand
    {
        get
        {
            return _checkInternalParameterCommand ??=
                new RelayCommand(CheckInternalParameterCommand_Execute, CheckInternalParameterCommand_CanExecute);
        }
    }

    /// <summary>
    /// The document's state is reset to false first. It is then set to true when every section is
    /// selected, or to null when only some are; with none selected it stays false.
    /// </summary>
    private void CheckInternalParameterCommand_Execute(object obj)
    {
        if (obj is NsDocument nsMisura)
        {
            nsMisura.Select(false);
            if (nsMisura.CategoryMisure.Sections.Any(s => s.IsSelected))
            {
                nsMisura.Select(nsMisura.CategoryMisure.Sections.All(s => s.IsSelected) ? true : null);
            }

            // CanAccept is computed, so the view must be told that it may have changed.
            OnPropertyChanged(nameof(CanAccept));
        }
    }

    private bool CheckInternalParameterCommand_CanExecute(object obj)
    {
        return true;
    }

    /// <summary>
    /// Runs from the constructor and raises CanAccept, so bindings start from the cleared state.
    /// </summary>
    void ClearSelection()
    {
        foreach (NsDocument doc in Misure.QueryableSourceCollection.Cast<NsDocument>())
        {
            doc.IsSelected = false;
        }

        OnPropertyChanged(nameof(CanAccept));
    }
}
