/*
 * Edits a project's configuration: reference normative, territorial class, tonal calculation
 * method, isophonic normative, the residual flag and the percentile list. The constructor loads
 * these from the config into bindable properties. Changing the selected normative repopulates its
 * territorial classes and reselects one. The OK command copies the values back into the same
 * config object before the base class handles it.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;
using System.Collections.ObjectModel;

namespace MiriLia.NsModules.ViewModel;

public class ProjectSettingsVM : AppSettingsVM
{
    private ProjectConfig _config;
    private ClasseTerritoriale _classeTerritorialeAssegnata;
    private List<ClasseTerritoriale> _classiTerritorialiDisponibili = new List<ClasseTerritoriale>();
    private List<MetodoCalcoloTonale> _modalitàCalcoloTonaliDisponibili = new List<MetodoCalcoloTonale>();
    private MetodoCalcoloTonale _modalitàCalcoloTonaliAssegnata;
    /// <summary>
    /// These defaults are reapplied in the constructor. They remain in effect when no config is
    /// supplied.
    /// </summary>
    private PhonLevelNormative _normativaIsofonica = PhonLevelNormative.UK_DMRB_UKDMRB_2019;
    private bool _noCodeAsResidual = true;
    public ProjectSettingsVM(ResourceDictionaries.ViewModel.MainVMBase mainVM, ProjectConfig config) : base(mainVM)
    {
        _config = config;
        // With a null config, the percentile grid starts empty. Otherwise it is replaced below.
        Internal.PercentiliVM = new PercentiliGridVM(mainVM as MainWindowViewModel) { Percentili = new ObservableCollection<PercentiliView>() };
        // The list offers every value of the enum, in declaration order.
        ModalitàCalcoloTonaliDisponibili = Enum.GetValues(typeof(MetodoCalcoloTonale)).Cast<MetodoCalcoloTonale>().ToList();
        NormativaIsofonica = PhonLevelNormative.UK_DMRB_UKDMRB_2019;
        NoCodeAsResidual = true;
        if (config != null)
        {
            Internal.PercentiliVM = new PercentiliGridVM(MainVM as MainWindowViewModel)
            {
                Percentili = new ObservableCollection<PercentiliView>(config.Percentili.Select(p => new PercentiliView() { ColValueReadOnly = true, Level = p }))
            };
            ClassiTerritorialiDisponibili = ElementoSelected?.ClassiTerritoriali ?? new List<ClasseTerritoriale>();
            // The normative is matched by name. If no element has that name, the selection becomes
            // null.
            ElementoSelected = Elementi.FirstOrDefault(n => n.Name == config.NormativaDiRiferimentoName);
            ModalitàCalcoloTonaliAssegnata = config.MetodoCalcoloTonale;
            NormativaIsofonica = config.NormativaIsofoniche;
            NoCodeAsResidual= config.NoCodeAsResidual;
        }
    }
    public bool CanAccept { get { return true; } }

    public List<ClasseTerritoriale> ClassiTerritorialiDisponibili
    {
        get
        {
            return _classiTerritorialiDisponibili;
        }
        // Assigning the list also picks the assigned class. The first entry is the default. If the
        // config already holds a class with an Id, the class is looked up by Name instead, and an
        // empty ClasseTerritoriale is used when none matches. An empty or null list leaves the
        // previous assignment untouched.
        set
        {
            _classiTerritorialiDisponibili = value;
            OnPropertyChanged(nameof(ClassiTerritorialiDisponibili));
            if (ClassiTerritorialiDisponibili?.Count > 0)
            {
                ClasseTerritorialeAssegnata = ClassiTerritorialiDisponibili[0];

                if (_config?.ClasseTerritoriale?.Id != null)
                {
                    ClasseTerritorialeAssegnata = ClassiTerritorialiDisponibili.FirstOrDefault(c => c.Name == _config.ClasseTerritoriale.Name) ?? new ClasseTerritoriale();
                }
            }
        }
    }

    public ClasseTerritoriale ClasseTerritorialeAssegnata { get { return _classeTerritorialeAssegnata; } set { _classeTerritorialeAssegnata = value; OnPropertyChanged(nameof(ClasseTerritorialeAssegnata)); } }

    public List<MetodoCalcoloTonale> ModalitàCalcoloTonaliDisponibili { get { return _modalitàCalcoloTonaliDisponibili; } set { _modalitàCalcoloTonaliDisponibili = value; OnPropertyChanged(nameof(ModalitàCalcoloTonaliDisponibili)); } }

    public MetodoCalcoloTonale ModalitàCalcoloTonaliAssegnata { get { return _modalitàCalcoloTonaliAssegnata; } set { _modalitàCalcoloTonaliAssegnata = value; OnPropertyChanged(nameof(ModalitàCalcoloTonaliAssegnata)); } }

    public PhonLevelNormative NormativaIsofonica { get { return _normativaIsofonica; } set { _normativaIsofonica = value; OnPropertyChanged(nameof(NormativaIsofonica)); } }

    public bool NoCodeAsResidual { get { return _noCodeAsResidual; } set { _noCodeAsResidual = value; OnPropertyChanged(nameof(NoCodeAsResidual)); } }


    /// <summary>
    /// A new normative brings its own territorial classes. Reassigning the list triggers the class
    /// reselection in its setter.
    /// </summary>
    public override void SelectionChanged()
    {
        base.SelectionChanged();

        ClassiTerritorialiDisponibili = ElementoSelected?.ClassiTerritoriali ?? new List<ClasseTerritoriale>();

    }

    /// <summary>
    /// Without a config, nothing is written back. A null selection is stored as an empty name or a
    /// new ClasseTerritoriale rather than null. Percentiles are saved in the grid's row order.
    /// </summary>
    protected override void OkCommand_Execute(object obj)
    {
        if (_config != null)
        {
            _config.NormativaDiRiferimentoName = ElementoSelected?.Name ?? "";
            _config.ClasseTerritoriale = ClasseTerritorialeAssegnata ?? new ClasseTerritoriale();
            _config.MetodoCalcoloTonale = ModalitàCalcoloTonaliAssegnata;
            _config.NormativaIsofoniche = NormativaIsofonica;
            _config.NoCodeAsResidual = NoCodeAsResidual;
            _config.Percentili = Internal.PercentiliVM.Percentili.Select(p => p.Level).ToList();
        }
        base.OkCommand_Execute(obj);
    }
}
