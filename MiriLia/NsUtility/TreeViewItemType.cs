namespace MiriLia.NsUtility;

/// <summary>
/// Kind of a node in the project trees; one bit each, since callers test several kinds at once
/// with a mask.
/// </summary>
[Flags]
public enum TreeViewItemType
{
    Generic = 0,
    Measure = 1 << 0,
    Leq = 1 << 1,
    LeqSingleData = 1 << 2,
    MeasureSingleData = 1 << 3,
    Lep = 1 << 4,
    MeasureHw = 1 << 5,
    MeasureRunningLeq = 1 << 6,
    RunningLeq = 1 << 7,
    RunningLeqStored = 1 << 8,
    Analysis = 1 << 9,
    Meter = 1 << 10,
    /// <summary>The first commit's results list (TabProjectRisultatiVM.GetMisureBase) names the plain measures it types Measure so.</summary>
    Misura = Measure,
    MisuraDerivata = 1 << 12,
    Octave = 1 << 13,
    ThirdOctave = 1 << 14,
    Spectral = 1 << 15,
    SpettroMinimiMobile = 1 << 16,
    ReportBasic = 1 << 17,
    ReportTemplate = 1 << 18,
    // NsMisuraView.IsEnabled: the rows derived from these measures (a spectrum's bands, whose title row can't be
    // checked) are enabled on their own; the others' (running Leq) when their original is shown.
    MISURASINGOLA = Octave,
    MACROMISURAPADRE = ThirdOctave,
    MACROMISURATEMPORALE = Analysis,
    DOSE = 1 << 22,
    /// <summary>The running Leq between the cursors (named TraCursoriName), enabled with two cursors at least.</summary>
    CURSORI = RunningLeqStored,
    WaveForm = 1 << 24,
    PolarPlot = 1 << 25,
    ModalParam = 1 << 26,
}

/// <summary>The kinds of analysis window (NsVistaBase.VistaType) that show no cursors.</summary>
public static class VistaType
{
    public const TreeViewItemType WaveForm = TreeViewItemType.WaveForm;
    public const TreeViewItemType PolarPlot = TreeViewItemType.PolarPlot;
    public const TreeViewItemType ModalParam = TreeViewItemType.ModalParam;
}
