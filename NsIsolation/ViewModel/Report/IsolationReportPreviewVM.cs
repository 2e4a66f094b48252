/*
 * Builds a preview document for one unit and one building report, which is either a partition or a
 * piece of equipment. CompileDocument runs the sequence: it recomputes the unit's indexes against
 * reference curves and limits, then optionally renders a plot per index into PlotBase64, then
 * calls ExportByWordTemplate. That method picks a Word template by report kind and fills it from
 * the ReportTemplateInsulation built by GetReport's partition or equipment branch. The caller
 * supplies the plot delegates GetIndexPlot and GetEquipmentPlot, and without them no plots are
 * made. Temporary files made on the way are collected in _fileToDelete and deleted by the
 * finalizer.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Logging;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.Legacy;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using FastReport.Export.Html;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Rocket.PdfGenerator;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows;
using SolvoDor;
using System.Reflection;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Report
{
    /// <summary>
    /// Holds the state of one preview: the unit, the report, and an optional Index that narrows
    /// every list to one index kind. It also holds the output paths WordPreview and PdfPreview,
    /// which CompileDocument refills on each call.
    /// </summary>
    public class IsolationReportPreviewVM : MainVMPartBase
    {
        // Field names
        private string FIELD_INDEX_NAME = "indexname";  // Example: Rw (C;Ctr)
        private string FIELD_INDEX_NAME_RESULT = "indexNameResult"; // Rw (C;Ctr) = (66;-3)
        private string FIELD_INDEX_NAME_RESULT_C = "indexNameResultC"; // Rw (C) = 66
        private string FIELD_INDEX_NAME_RESULT_CTR = "indexNameResultCtr"; // Rw (Ctr) = -3
        private string FIELD_INDEX_RESULT = "indexResult";  // Value of index
        private string FIELD_INDEX_RESULT_C = "indexResultC";  // Value of index c
        private string FIELD_INDEX_RESULT_CTR = "indexResultCtr";  // Value of index Ctr
        private string FIELD_NORMATIVA = "normativa";   // Normativa
        private string FIELD_CLIENTE = "cliente";    // Cliente
        private string FIELD_DATE = "Date";    // Date
        private string FIELD_SRCROOM_NAME = "srcroom";    // Source room
        private string FIELD_RCVROOM_NAME = "recvroom";    // Receiver room
        private string FIELD_SRCROOM_VOLUME = "srcvolume";    // Source room volume
        private string FIELD_RCVROOM_VOLUME = "rcvvolume";    // Receiver room volume
        private string FIELD_INDEX_TABLE = "indexTable";    // Index table
        private string FIELD_INDEX_PLOT = "indexplot";    // Index plot

        // Template names
        private string TEMPLATE_NAME_PARTITION = "NsInsulationBase";   
        /// <summary>
        /// An equipment report whose NormativaEquipmentName contains "16032" uses the first of
        /// these templates, and any other or null name uses the second; partitions always use
        /// TEMPLATE_NAME_PARTITION.
        /// </summary>
        private string TEMPLATE_NAME_EQUIPMENT_16032 = "NsEquipment16032Base";
        private string TEMPLATE_NAME_EQUIPMENT_10052 = "NsEquipment10052Base";

        /// <summary>
        /// Template last built by ExportByWordTemplate; it is null when GetReport produced nothing
        /// for the current report type and data.
        /// </summary>
        private ReportTemplateInsulation _rti;
        /// <summary>
        /// Grows on every CompileDocument call with plot bitmaps, the docx path and the export
        /// result path; the entries are only removed from disk by the finalizer.
        /// </summary>
        public List<string> _fileToDelete = new List<string>();
        /// <summary>
        /// Starts unsignaled; being an AutoResetEvent, each Set releases a single waiting thread
        /// and then resets on its own.
        /// </summary>
        public AutoResetEvent PreviewShown { get; private set; } = new AutoResetEvent(false);
        /// <summary>
        /// Empty until an export succeeds, so CompileDocument returning an empty string means no
        /// document was produced.
        /// </summary>
        private string _pdfPreview = string.Empty;

        /// <summary>
        /// Static, so the localized strings are loaded once at type initialization and keep the
        /// resource language of that moment. Each entry prefixes the index symbol to its
        /// description, and the table is handed to Unit.InitIndexes.
        /// </summary>
        public static Dictionary<IndexEnum, string> INDEX_DESCRIPTION = new Dictionary<IndexEnum, string> {
            {IndexEnum.R, $"R: {ResourceDictionaries.Utility.LoadString("TermineRDescription")}" },
            {IndexEnum.RPrime, $"R': {ResourceDictionaries.Utility.LoadString("TermineRprimoDescription")}" },
            {IndexEnum.D2mn, $"D2m,n: {ResourceDictionaries.Utility.LoadString("TermineD2mnDescription")}" },
            {IndexEnum.D2mnT, $"D2m,nT: {ResourceDictionaries.Utility.LoadString("TermineD2mnTDescription")}" },
            {IndexEnum.Dtr2mn, $"Dtr2m,nT: {ResourceDictionaries.Utility.LoadString("TermineD2mnTDescription")}" },

            {IndexEnum.Dne, $"Dne: {ResourceDictionaries.Utility.LoadString("TermineDneDescription")}" },
            {IndexEnum.DnT, $"DnT: {ResourceDictionaries.Utility.LoadString("TermineDnTDescription")}" },
            {IndexEnum.Ln, $"Ln: {ResourceDictionaries.Utility.LoadString("TermineLnDescription")}" },
            {IndexEnum.LPrimen, $"L'n: {ResourceDictionaries.Utility.LoadString("TermineLprimonDescription")}" },
            {IndexEnum.LPrimenT, $"L'nT: {ResourceDictionaries.Utility.LoadString("TermineLprimonTDescription")}" },

            {IndexEnum.RPrime45, $"R'45: {ResourceDictionaries.Utility.LoadString("TermineRprimo45Description")}" },
            {IndexEnum.RPrimetrs, $"R't,rs: {ResourceDictionaries.Utility.LoadString("TermineRprimoTrsDescription")}" },

            {IndexEnum.RasMax, $"LASmax: {ResourceDictionaries.Utility.LoadString("TermineRprimo45Description")}" },
            {IndexEnum.Raeq, $"LAeq: {ResourceDictionaries.Utility.LoadString("TermineRprimoTrsDescription")}" },

            {IndexEnum.Dtr2mn2, $"Dtr,2m,2: {ResourceDictionaries.Utility.LoadString("TermineDtr2mnDescription")}" },
            {IndexEnum.Dls2mn, $"Dls,2m,n: {ResourceDictionaries.Utility.LoadString("TermineDls2mnDescription")}" },
            {IndexEnum.Dls2mnT, $"Dls,2m,n: {ResourceDictionaries.Utility.LoadString("TermineDls2mnTDescription")}" },

        };

        /// <summary>
        /// Same descriptions without the symbol prefix, apart from the D2mnT entry; unlike
        /// INDEX_DESCRIPTION it has no Dtr2mn key, so a lookup of that key throws.
        /// </summary>
        public static Dictionary<IndexEnum, string> INDEX_DESCRIPTION_SIMPLE = new Dictionary<IndexEnum, string> {
            {IndexEnum.R, ResourceDictionaries.Utility.LoadString("TermineRDescription") },
            {IndexEnum.RPrime, ResourceDictionaries.Utility.LoadString("TermineRprimoDescription")},
            {IndexEnum.D2mn, ResourceDictionaries.Utility.LoadString("TermineD2mnDescription")},
            {IndexEnum.D2mnT, $"D2m,nT: {ResourceDictionaries.Utility.LoadString("TermineD2mnTDescription")}" },
            
            {IndexEnum.Dne, ResourceDictionaries.Utility.LoadString("TermineDneDescription")},
            {IndexEnum.DnT, ResourceDictionaries.Utility.LoadString("TermineDnTDescription")},
            {IndexEnum.Ln, ResourceDictionaries.Utility.LoadString("TermineLnDescription")},
            {IndexEnum.LPrimen, ResourceDictionaries.Utility.LoadString("TermineLprimonDescription")},
            {IndexEnum.LPrimenT, ResourceDictionaries.Utility.LoadString("TermineLprimonTDescription")},
            
            {IndexEnum.RPrime45, ResourceDictionaries.Utility.LoadString("TermineRprimo45Description")},
            {IndexEnum.RPrimetrs, ResourceDictionaries.Utility.LoadString("TermineRprimoTrsDescription")},
            
            {IndexEnum.RasMax, ResourceDictionaries.Utility.LoadString("TermineRprimo45Description")},
            {IndexEnum.Raeq, ResourceDictionaries.Utility.LoadString("TermineRprimoTrsDescription")},
            
            {IndexEnum.Dtr2mn2, ResourceDictionaries.Utility.LoadString("TermineDtr2mnDescription")},
            {IndexEnum.Dls2mn, ResourceDictionaries.Utility.LoadString("TermineDls2mnDescription")},
            {IndexEnum.Dls2mnT, ResourceDictionaries.Utility.LoadString("TermineDls2mnTDescription")},
        };

        /// <summary>
        /// Index may be null, in which case every index of the report and its positions is plotted
        /// and reported. Position and the plot delegates stay null until the caller sets them.
        /// </summary>
        public IsolationReportPreviewVM(IsolationMainVM mainVM, Apartment a, IBuildingReport br, IndexValues index) : base(mainVM)
        {
            Unit = a;
            BuildingReport = br;

            Index = index;
        }

        /// <summary>
        /// Runs on the garbage collector's schedule, so the temp files stay on disk until this
        /// object is collected; File.Delete does not throw when a listed file is already gone.
        /// </summary>
        ~IsolationReportPreviewVM()
        {
            foreach (string file in _fileToDelete)
            {
                File.Delete(file);
            }
        }

        public Apartment Unit { get; set; }
        public IBuildingReport BuildingReport { get; set; }
        public SourcePosition Position { get; set; }
        public IndexValues Index { get; set; }

        /// <summary>
        /// Called once per partition index with the main VM, the report, the position (null for the
        /// totals) and a new IndexElement made of the index id, its description and an empty
        /// string. A null bitmap means no plot is stored.
        /// </summary>
        public Func<IsolationMainVM, IBuildingReport, SourcePosition, IndexElement, Task<Bitmap>> GetIndexPlot { get; set; }
        /// <summary>
        /// Called for equipment reports with a spectrum built by GetEquipmentValues from the
        /// equipment norm's band range.
        /// </summary>
        public Func<IsolationMainVM, SpectreValue, BuildingEquipment, Task<Bitmap>> GetEquipmentPlot { get; set; }

        /// <summary>
        /// The setter raises PropertyChanged so a bound viewer reloads each time an export assigns
        /// a new path.
        /// </summary>
        public string PdfPreview { 

            get => _pdfPreview; 
            set
            {
                _pdfPreview = value;
                OnPropertyChanged("PdfPreview");
            }        
        }

        /// <summary>
        /// Path of a temp .docx that gets a fresh GUID name on each export; the Word template is
        /// written here and its path is also queued for deletion.
        /// </summary>
        public string WordPreview { get; set; }

        /// <summary>
        /// First report of the current project, or null when there is no project or no reports; its
        /// Internal.Config, when present, supplies the general header of the template.
        /// </summary>
        public NsReport CurrentReport
        {
            get
            {
                return MainVM.CurrentProject?.Reports?.FirstOrDefault();
            }
        }

        /// <summary>
        /// The two kind checks are type tests on BuildingReport; a report of neither type makes
        /// GetReport return null and nothing is exported.
        /// </summary>
        public bool IsReportPartition
        {
            get => BuildingReport is BuildingPartition;
        }

        public bool IsReportEquipment
        {
            get => BuildingReport is BuildingEquipment;
        }

        /// <summary>
        /// The order matters: indexes are rebuilt first, plots are then attached to them, and the
        /// export reads both. It returns PdfPreview, which keeps its earlier value when this export
        /// fails.
        /// </summary>
        internal async Task<string> CompileDocument()
        {
            // Clearing first makes InitIndexes rebuild the list from scratch instead of appending
            // to what a previous compile left.
            Unit.ClearIndexList();

            // The report's own bands drive both reference lookups, so references line up band by
            // band with the measured values.
            double[] bands = BuildingReport.GetBands().ToArray();
            // Maps band frequency to the reference point's Third value; for example bands {100,
            // 125} give two entries. ToDictionary throws if the reference yields the same band
            // twice.
            Dictionary<double, double> refDict = Configurator.GetReferenceByIndex(IndexEnum.R, bands)
                .ToDictionary(pair => pair.Key, pair => pair.Value.Third);
            Dictionary<double, double> refDictDLs2m = Configurator.GetReferenceByIndex(IndexEnum.Ln, bands)
                .ToDictionary(pair => pair.Key, pair => pair.Value.Third);
            // The limits are taken from the reference standard as it is now (the standards editor may have changed it).
            NormativaBuilding? nb = Configurator.Instance.GetNormativaBuilding(MainVM.CurrentProject?.Building?.NormativaMisuraName)?
                .InitLimits(Configurator.Instance.GetRiferimentoNormativoInsulation(MainVM.CurrentProject?.Building?.RiferimentoNormativoName));
            // nb is passed even when null, which happens when either the measurement norm name or
            // the reference standard name does not resolve.
            Unit.InitIndexes(INDEX_DESCRIPTION, refDict, refDictDLs2m, nb);
            // Plots are made for partitions, and for equipment only when
            // UsingNormativaEquipmentEng is set; a null MainVM counts as false.
            if (IsReportPartition || (MainVM?.UsingNormativaEquipmentEng ?? false))
            {
                await PlotIndexes();
            }
            
            string unitJson = JsonConvert.SerializeObject(Unit);
            // Templates are looked up in an "export" folder beside the running assembly.
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (dir != null)
            {               
                // When the directory is null, no export runs and the previous PdfPreview is
                // returned.
                ExportByWordTemplate(dir, MainVM?.CurrentProject?.Building?.NormativaEquipmentName);
            }
            return PdfPreview;
        }

        /// <summary>
        /// Plots the report's own totals first, passing a null position, and then each position.
        /// Results are written into the IndexValues objects through PlotBase64. An exception is
        /// logged and swallowed, so one failing plot skips all later ones while CompileDocument
        /// still goes on to export.
        /// </summary>
        private async Task PlotIndexes()
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                if (BuildingReport != null)
                {
                    var indexes = BuildingReport.IndexesReview;
                    indexes = await PlotIndexesForPosition(null, indexes);
                    foreach (var pos in BuildingReport.Posizioni)
                    {
                        indexes = pos.IndexesReview;
                        indexes = await PlotIndexesForPosition(pos, indexes);
                    }
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// With a preset Index the filtered list is new, but it holds the same IndexValues objects,
        /// so PlotBase64 changes reach the report either way. Null entries are skipped.
        /// </summary>
        private async Task<List<IndexValues>> PlotIndexesForPosition(SourcePosition pos, List<IndexValues> indexes)
        {
            // A preset Index keeps, of the given list, the index of the same kind (each position plots its own).
            if (Index != null)
            {
                indexes = indexes.Where(i => i.Id == Index.Id).ToList();
            }
            foreach (var indexVal in indexes)
            {
                if (indexVal != null)
                {
                    Bitmap bitmap= null;
                    // For a partition, pos is null for the totals, which the delegate receives
                    // unchanged.
                    if (BuildingReport is BuildingPartition && GetIndexPlot != null)
                    {                    
                        bitmap = await GetIndexPlot( MainVM, BuildingReport, pos, new (indexVal.Id, indexVal.Id.ToDescription(), ""));
                    }
                    
                    // For equipment the spectrum is recomputed for every index in the list, and
                    // this plot replaces any partition plot from above.
                    var eb = BuildingReport as BuildingEquipment;
                    if (eb != null&& GetEquipmentPlot != null)
                    {
                        (double[] spectreBands, double[] spectreValues) = GetEquipmentValues(eb);
                        SpectreValue sv = new SpectreValue(spectreBands, spectreValues, default(SettoriDecadimento), null);
                        bitmap = await GetEquipmentPlot(MainVM, sv, eb);
                    }
                    
                    if (bitmap != null)
                    {
                        // The path is queued for deletion before Save, so a file that is only
                        // partly written is still removed later.
                        string bmpPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.bmp");
                        _fileToDelete.Add(bmpPath);
                        bitmap.Save(bmpPath);
                        // The bitmap goes through a file and comes back as a base64 string, which
                        // is what the serialized index and the templates carry.
                        indexVal.PlotBase64 = Convert.ToBase64String(File.ReadAllBytes(bmpPath));
                    }                  
                }
            }
            return indexes;
        }

        /// <summary>
        /// Replaces the inner HTML of the element with the given id, so markup in fieldValue is
        /// inserted as markup rather than as text. It returns null and leaves the document
        /// unchanged when no element has that id.
        /// </summary>
        private HtmlNode SetSingleValue(HtmlDocument html, string fieldId, string fieldValue)
        {
            var htmlIndexRw = html.GetElementbyId(fieldId);
            if (htmlIndexRw != null)
            {
                htmlIndexRw.InnerHtml = fieldValue;
            }
            return htmlIndexRw;
        }

        /// <summary>
        /// Shows the wait cursor for the whole export and restores the prior state in finally, even
        /// when the export throws. A null prior state restores false.
        /// </summary>
        private void ExportByWordTemplate(string dir, string? normEquip)
        {
            BaseLogged.log.Debug("Begin");
            bool? prevNominaleState = MainVM.ComandiGrafici.WaitCursor(true);
            try
            {
                ExportManager em = new ExportManager(ExportType.ExportWordTemplate);
                WordPreview = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.docx");
                // Example: a partition gives NsInsulationBase; equipment with a norm name
                // containing "16032" gives NsEquipment16032Base; equipment with a null name gives
                // NsEquipment10052Base, because null?.Contains(...) == true is false.
                string tem = BuildingReport is BuildingPartition ? TEMPLATE_NAME_PARTITION :
                    normEquip?.Contains("16032") == true ? TEMPLATE_NAME_EQUIPMENT_16032 : TEMPLATE_NAME_EQUIPMENT_10052;
                string pathWordTemplate = Path.Combine(dir, "export", tem);
                // Queued before the export runs, so a docx left behind by a failed export is still
                // deleted later.
                _fileToDelete.Add(WordPreview);

                
                _rti = GetReport();
                // A null template leaves PdfPreview at its earlier value.
                if (_rti != null)
                {
                    // The returned path becomes PdfPreview and is queued for deletion as well.
                    PdfPreview = em.ExportOnWordByTemplate(_rti.TemplateGeneral, new List<ReportTemplate> { _rti }, WordPreview, pathWordTemplate, true);
                    _fileToDelete.Add(PdfPreview);
                }
            }
            catch (Exception exc)
            {
                BaseLogged.log.Error(exc);
            }
            finally
            {
                MainVM.ComandiGrafici.WaitCursor(prevNominaleState ?? false);
            }
            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Dispatches on the report's runtime type and returns null for any report that is neither
        /// a partition nor equipment.
        /// </summary>
        private ReportTemplateInsulation GetReport()
        {
            ReportTemplateInsulation? ret = null;

            if (IsReportPartition)
            {
                ret = GetReportPartiton();
            }
            else if (IsReportEquipment)
            {
                ret = GetReportEquipment();
            }

            return ret;
        }

        /// <summary>
        /// It needs a non-empty measurement norm name and successful lookups of the measurement
        /// norm, the rating norm and the reference standard; if any is missing it returns null.
        /// Without a report config the header is an empty ReportTemplateGeneral. An exception after
        /// ret is assigned returns the partly filled template, with only the index groups added so
        /// far.
        /// </summary>
        private ReportTemplateInsulation? GetReportPartiton()
        {
            BaseLogged.log.Debug("Begin");
            ReportTemplateInsulation ret = null;
            try
            {   
                ReportTemplateGeneral rtg = new ReportTemplateGeneral();
                if (!string.IsNullOrEmpty(MainVM.CurrentProject?.Building?.NormativaMisuraName))
                {
                    if (BuildingReport is BuildingPartition bp)
                    {
                        NormativaBuilding normMeas = Configurator.Instance.GetNormativaBuilding(MainVM.CurrentProject.Building.NormativaMisuraName);
                        NormativaBuilding normValu = Configurator.Instance.GetNormativaBuilding(MainVM.CurrentProject.Building.NormativaValutazioneName);
                        StandardIndex rifNorm = Configurator.Instance.GetRiferimentoNormativoInsulation(MainVM.CurrentProject.Building.RiferimentoNormativoName);
                        if (normMeas != null && normValu != null && rifNorm != null)
                        {
                            if (CurrentReport?.Internal?.Config != null)
                            {
                                rtg = CurrentReport.GetReportGeneral(MainVM.CurrentProject, CurrentReport.Internal.Config);
                            }

                            ret = new ReportTemplateInsulation
                            {
                                TemplateGeneral = rtg,
                                Normativa = normMeas.DisplayFromNoiseType(bp.NoiseType),
                                NormativaRating = normValu.DisplayFromNoiseType(bp.NoiseType),
                                Unit = new LegacyUnitReview
                                {
                                    Name = Unit.Name,
                                    Description = Unit.Description,
                                    Floor = Unit.Floor,
                                    ClasseEdificio = Unit.ClasseEdificio?.ToString() ?? Unit.ClasseEdificioId
                                },
                                Partition = new LegacyPartition
                                {
                                    Area = BuildingReport.Area,
                                    Description = BuildingReport.Description,
                                    Name = BuildingReport.ToString(),
                                    ReceiverRoom = BuildingReport.Ricevente.Name,
                                    ReceiverRoomVolume = BuildingReport.Ricevente.Volume,
                                    SourceRoom = BuildingReport.Emittente.Name,
                                    Type = BuildingReport.NoiseType switch
                                    {
                                        MiriLia.NsUtility.NoiseType.Facade => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("FacadeLabel"),
                                        MiriLia.NsUtility.NoiseType.Impact => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("ImpactLabel"),
                                        MiriLia.NsUtility.NoiseType.Air => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("AirborneLabel"),
                                        _ => string.Empty,
                                    },
                                }
                            };
                            // When a single Index was passed in, the partition and every position report
                            // only their own index of that kind instead of their whole review list.
                            var indexes = Index != null ? bp.IndexesReview.Where(i => i.Id == Index.Id).ToList() : bp.IndexesReview;
                            // The totals go under the key "Total" in the same dictionary as the
                            // positions, which use their names as keys. Dictionary.Add throws on a
                            // repeated key, so a position named "Total" or two positions with the
                            // same name land in the catch.
                            GetReportPartitonIndexes(ret, normMeas, rifNorm, indexes, "Total");
                            foreach (SourcePosition item in bp.Posizioni)
                            {
                                indexes = Index != null ? item.IndexesReview.Where(i => i.Id == Index.Id).ToList() : item.IndexesReview;
                                GetReportPartitonIndexes(ret, normMeas, rifNorm, indexes, item.Name);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                MiriLia.NsUtility.BaseLogged.log.Error(exc);
            }
            BaseLogged.log.Debug("End");
            return ret;
        }

        /// <summary>
        /// Adds one group keyed by positionName, and inside it one LegacyIndex per non-null index,
        /// keyed by index name; Add throws if two indexes share a name. Null reference points count
        /// as 0. A compliance value outside the three known ones gets a null label.
        /// </summary>
        private void GetReportPartitonIndexes(ReportTemplateInsulation ret, NormativaBuilding normMeas, StandardIndex rifNorm, List<IndexValues> indexes, string positionName)
        {
            ret.Partition.Indexes.Add(positionName, new Dictionary<string, LegacyIndex>());
            foreach (IndexValues item in indexes)
            {
                if (item != null)
                {
                    ret.Partition.Indexes[positionName].Add(item.Name, new SolvoDor.LegacyIndex
                    {
                        Bands = item.Values.Select(v => v.Band.ToString()).ToArray(),
                        Name = item.Name,
                        BandsValues = item.Values.Select(v => v.Value).ToArray(),
                        BandsReferences = item.Reference.Select(v => v?.Value ?? 0).ToArray(),
                        BandShiftedReferences = item.ShiftedReference.Select(v => v?.Value ?? 0).ToArray(),
                        Description = item.Description,
                        Value = item.Value,
                        ValueC = item.ValueC,
                        ValueCtr = item.ValueCtr,
                        ValueC_50_3150 = item.ValueC_50_3150,
                        ValueCtr_50_3150 = item.ValueCtr_50_3150,
                        ValueC_50_5000 = item.ValueC_50_5000,
                        ValueCtr_50_5000 = item.ValueCtr_50_5000,
                        ValueC_100_5000 = item.ValueC_100_5000,
                        ValueCtr_100_5000 = item.ValueCtr_100_5000,
                        SumUntowardDev = item.TotalUntowardDeviation,
                        Compliance = (int?)item.Compliance,
                        ComplianceLabel = item.Compliance switch
                        {
                            PassFailEnum.Compliant => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("CompliantLabel"),
                            PassFailEnum.NonCompliant => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("NonCompliantLabel"),
                            PassFailEnum.WeaklyCompliant => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("WeaklyCompliantLabel"),
                            _ => null
                        },
                        Grafico = item.GetBitmap(),
                        Limit = item.Limit
                    });
                }
            }

            // The index of the reference standard that matches the report's noise type; with a
            // preset Index it is ignored in favour of Index.Id.
            var stdNormIndex = rifNorm.Indexes.FirstOrDefault(i => i.Type == BuildingReport.NoiseType);            
            // A measurement norm with no indexes takes its limits from the reference standard
            // before the lookup below.
            if (normMeas.Indexes.Count == 0)
            {
                normMeas = normMeas.InitLimits(rifNorm); // questa riga mette i limiti prendendoli da una riferimento normativo
            }
            IndexDescription? normIndex = Index == null ?
                normMeas.Indexes.FirstOrDefault(i => i.EqualsKey(stdNormIndex?.Key)) :
                normMeas.Indexes.FirstOrDefault(i => i.EqualsKey(Index.Id));

            // Only the first group that yields a match sets it. "Total" is added first, so its
            // index wins; if "Total" has no match, FirstOrDefault yields a null Value and a later
            // position can still fill it.
            if (ret.Partition.NormativaIndex == null)
            {
                ret.Partition.NormativaIndex = ret.Partition.Indexes[positionName].FirstOrDefault(i => normIndex?.EqualsCodeRaw(i.Key) ?? false).Value;
            }
        }

        /// <summary>
        /// The band range runs from the first low frequency to the last high frequency of the
        /// equipment norm; for example low {50, 63} and high {4000, 5000} give 50 to 5000. An empty
        /// list passes -1 for that end. An unknown norm returns two empty arrays, which
        /// GetReportEquipment treats as no report.
        /// </summary>
        private (double[],double[]) GetEquipmentValues(BuildingEquipment be)
        {
            (double[],double[]) ret = (Array.Empty<double> (), Array.Empty<double> ());
            NormativaBuilding? nb = Configurator.Instance.GetNormativaBuilding(MainVM?.CurrentProject?.Building?.NormativaEquipmentName);
            if (nb != null)
            {
                double lowF = nb.LowFrequencies.Length == 0 ? -1 : nb.LowFrequencies.First();
                double highF = nb.HighFrequencies.Length == 0 ? -1 : nb.HighFrequencies.Last();
                ret.Item1 = FrequencyBand.GetBands2(lowF, highF, true);
                ret.Item2 = be.Indexes.GetSpectreValues(ret.Item1);
            }
            return ret;
        }

        /// <summary>
        /// It needs the current project and a non-empty band range, and returns null otherwise or
        /// after a logged exception. It copies the maximum A- and C-weighted levels with their _n
        /// and _nT variants, the spectrum values, and the plot of the first review index, if there
        /// is one.
        /// </summary>
        private ReportTemplateInsulation? GetReportEquipment()
        {
            BaseLogged.log.Debug("Begin");
            ReportTemplateInsulation ret = null;
            try
            {
                ReportTemplateGeneral rtg = new ReportTemplateGeneral();
                if (BuildingReport is BuildingEquipment be && MainVM.CurrentProject != null)
                {
                    if (CurrentReport?.Internal?.Config != null)
                    {
                        rtg = CurrentReport.GetReportGeneral(MainVM.CurrentProject, CurrentReport.Internal.Config);
                    }
                    (double[] bands, double[] values) = GetEquipmentValues(be);
                    if (bands.Length > 0)
                    {
                        ret = new ReportTemplateInsulation
                        {
                            TemplateGeneral = rtg,
                            Unit = new LegacyUnitReview
                            {
                                Name = Unit.Name,
                                Description = Unit.Description,
                                Floor = Unit.Floor,
                                ClasseEdificio = Unit.ClasseEdificio?.ToString() ?? Unit.ClasseEdificioId
                            },
                            Equipment = new LegacyEquipment
                            {
                                Area = BuildingReport.Area,
                                Description = BuildingReport.Description,
                                Name = BuildingReport.Display,
                                ReceiverRoom = BuildingReport.Ricevente.Display,
                                ReceiverRoomVolume = BuildingReport.Ricevente.Volume,
                                SourceRoom = BuildingReport.Emittente.Display,
                                LAeq = be.Indexes.LAeqmax,
                                LAeq_nT = be.Indexes.LAeqmax_nT,
                                LAeq_n = be.Indexes.LAeqmax_n,
                                LAS = be.Indexes.LASmax,
                                LAS_nT = be.Indexes.LASmax_nT,
                                LAS_n = be.Indexes.LASmax_n,
                                LAF = be.Indexes.LAFmax,
                                LAF_nT = be.Indexes.LAFmax_nT,
                                LAF_n = be.Indexes.LAFmax_n,
                                LCeq = be.Indexes.LCeqmax,
                                LCeq_nT = be.Indexes.LCeqmax_nT,
                                LCeq_n = be.Indexes.LCeqmax_n,
                                LCS = be.Indexes.LCSmax,
                                LCS_nT = be.Indexes.LCSmax_nT,
                                LCS_n = be.Indexes.LCSmax_n,
                                LCF = be.Indexes.LCFmax,
                                LCF_nT = be.Indexes.LCFmax_nT,
                                LCF_n = be.Indexes.LCFmax_n,
                                Lxy = be.Indexes.SpectreLabel,
                                LxyValues = values,
                                Grafico = be.IndexesReview.FirstOrDefault()?.GetBitmap(),
                            }
                        };
                    }
                } 
            }
            catch (Exception exc)
            {
                MiriLia.NsUtility.BaseLogged.log.Error(exc);
            }
            BaseLogged.log.Debug("End");
            return ret;
        }

        /// <summary>
        /// Loads the FastReport template, feeds it the JSON through the first data connection
        /// (which throws if the template has none) and writes the JSON to a temp file. It then
        /// renders one HTML page with embedded pictures and converts that to an A4 PDF with zero
        /// margins, saved beside the HTML under the same name.
        /// </summary>
        private void ExportWithFastReport(string unitJson, string dir)
        {
            // att: la stringa di connessione utilizza la sintassi di FastReport
            var report = FastReport.Report.FromFile(Path.Combine(dir, "export", "InsulationReport2.frx"));
            report.Dictionary.Connections[0].ConnectionString = "Json = " + unitJson;
            File.WriteAllText(Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.json"), unitJson);
            string destPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
            report.Prepare();
            // export
            HTMLExport export = new HTMLExport()
            {
                ExportMode = HTMLExport.ExportType.Export,
                Navigator = false,
                EmbedPictures = true,
                SinglePage = true,
                PageBreaks = true,
                EnableMargins = true
            };
            report.Export(export, destPath);

            var generator = new HtmlToPdfConverter();
            generator.Size = PageSize.A4;
            generator.Margins = new PageMargins { Bottom = 0f, Top = 0f, Left = 0f, Right = 0f };
            string tempPdfFilePath = Path.ChangeExtension(destPath, ".pdf");
            generator.GeneratePdfFromFile(destPath, null, tempPdfFilePath);
            PdfPreview = tempPdfFilePath;
        }

        /// <summary>
        /// Set by the owner; it receives this instance so the owner can tell which preview is
        /// closing.
        /// </summary>
        public Action<IsolationReportPreviewVM> CloseAction { get; set; }

        /// <summary>
        /// Does nothing when no CloseAction has been set.
        /// </summary>
        internal void Close()
        {
            CloseAction?.Invoke(this);
        }

        #region Equality

        /// <summary>
        /// The string result concatenates the two ids with no separator, so for example ids "1" and
        /// "23" give the same key as "12" and "3".
        /// </summary>
        internal static string GetKey(Apartment a, IBuildingReport br)
        {
            return a.Id + br.Id;
        }

        /// <summary>
        /// Computed from the current Unit and BuildingReport each time, so replacing either one
        /// changes the key.
        /// </summary>
        internal string GetKey()
        {
            return GetKey(Unit, BuildingReport);
        }

        #endregion

        public Dictionary<IndexEnum, string> GetIndexDescriptions()
        {
            Dictionary<IndexEnum, string> ret = new Dictionary<IndexEnum, string>();
            return ret;
        }
    }
}
