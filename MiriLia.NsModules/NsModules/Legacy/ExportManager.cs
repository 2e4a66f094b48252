/*
 * Drives Word through COM to turn report objects into documents. The constructor kills leftover
 * automation Word processes and starts a hidden instance. Each public operation then opens a
 * document, works on it and ends in CloseExportManager, which discards unsaved documents and quits
 * Word. For a template export, the variable name of each field is read from its code text after
 * DOCVARIABLE or KEYWORDS. The report's GetField supplies a value that replaces the field result:
 * scalars as text, tables, images and Excel or Word objects pasted at the field, while marked
 * blocks are repeated once per report, partition position or environmental level. The fields
 * _word, _doc and _template are shared by all these steps, so work must happen after construction
 * and before CloseExportManager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using System.Windows.Media.Imaging;

using Microsoft.Office.Interop.Word;
using Newtonsoft.Json;
using System.Diagnostics;

using System.Management;
using log4net;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Word.Application;
using Range = Microsoft.Office.Interop.Word.Range;
using SolvoDor;

namespace MiriLia.NsModules.Legacy
{
    public partial class ExportManager : BaseLoggedLegacy
    {
        /// <summary>
        /// Word instance, created only when the constructor gets a Word export type; otherwise it
        /// stays null, and only the two RTF save methods test for that before use.
        /// </summary>
        private Application _word;
        /// <summary>
        /// Document being built. Each public method assigns it, and CloseExportManager closes it
        /// without saving, so results must be written with SaveAs2 before then.
        /// </summary>
        private Document _doc;
        /// <summary>
        /// Template opened in place by TryOpenTemplate for LoadWordTemplate only; it is closed
        /// unsaved, so the template file is left unchanged.
        /// </summary>
        private Document _template;
        private Dictionary<string, List<Bitmap>> _grafici;

        #region TemplateWord
        /// <summary>
        /// Field-code keywords GetDocVariableName searches for; the variable name is the text after
        /// the keyword and one separator character, cut at MERGEFORMAT_TAG.
        /// </summary>
        private const string DOCVARIABLE_TAG = "DOCVARIABLE";
        private const string KEYWORDS_TAG = "KEYWORDS";
        /// <summary>
        /// Switch Word appends to field codes; CleanVariableName cuts the name at its first
        /// occurrence so the switch never becomes part of it.
        /// </summary>
        private const string MERGEFORMAT_TAG = "\\* MERGEFORMAT";
        #endregion

        /// <summary>
        /// Gap in points that NewShapeGraphic leaves below a text box before placing its copy, and
        /// that it adds again when testing whether the copy fits above the footer.
        /// </summary>
        private const int OFFSET_SHAPE = 30;

        #region Bookmarks
        /// <summary>
        /// Bookmarks around the sources block, which ManageMultipleSources copies once per extra
        /// report.
        /// </summary>
        private const string BOOKMARK_SOURCE_BEGIN = "Begin_Sources_Block";
        private const string BOOKMARK_SOURCE_END = "End_Sources_Block";

        /// <summary>
        /// Bookmarks around the index block, which ManageMultipleIndexes copies once per extra
        /// partition position.
        /// </summary>
        private const string BOOKMARK_INDEX_BEGIN = "begin_index_block";
        private const string BOOKMARK_INDEX_END = "end_index_block";

        private const string BOOKMARK_ENVIRONMENT_BEGIN = "Begin_Environment_Block";
        private const string BOOKMARK_ENVIRONMENT_END = "End_Environment_Block";
        #endregion

        #region Metodi pubblici di utility

        /// <summary>
        /// Costruttore della classe
        /// </summary>
        /// <param name="type">
        /// tipo di export 
        /// 
        /// word -> prevede interazione con home
        /// </param>
        public ExportManager(ExportType type)
        {
            // Other export types leave _word null. The RTF save methods then do nothing,
            // LoadWordTemplate returns TemplateNotLoaded, and the remaining instance methods throw
            // on first use.
            if(type == ExportType.Word || type == ExportType.ExportWordTemplate)
            {
                // Only processes whose command line shows the COM automation switches are killed.
                // This clears stuck instances from earlier runs, and it would also end the Word of
                // any other ExportManager still at work.
                CloseOldInstnances("WINWORD");
                _word = new Application();
                // Alerts are off so that Close, Quit and SaveAs2 never block on a dialog in the
                // hidden instance.
                _word.DisplayAlerts = WdAlertLevel.wdAlertsNone;
            }
        }


        #endregion

        #region Eventi
           
        #endregion

        #region Metodi pubblici

        /// <summary>
        /// Salva un file RTF come template Word (dotx)
        /// </summary>
        public void SaveRtfAsDotx(string rtfFile, string templatePath)
        {
            // Documents.Add builds a new document based on the RTF, so the RTF file is not
            // changed. The finally block quits Word even on success, so this manager cannot be
            // used again.
            try
            {
                if (_word != null)
                {
                    _doc = _word.Documents.Add(rtfFile);
                    // SaveAs2 takes its FileFormat argument as object, hence the boxed enum.
                    object format = WdSaveFormat.wdFormatXMLTemplate;
                    _doc.SaveAs2(templatePath, format);
                }
            }
            finally
            {
                CloseExportManager();
            }
        }
        /// <summary>
        /// Works the same as SaveRtfAsDotx but writes a normal XML document instead of a template,
        /// and it also quits Word when done.
        /// </summary>
        public void SaveRtfAsDocx(string rtfFile, string docPath)
        {
            try
            {
                if (_word != null)
                {
                    _doc = _word.Documents.Add(rtfFile);
                    object format = WdSaveFormat.wdFormatXMLDocument;
                    _doc.SaveAs2(docPath, format);
                }
            }
            finally
            {
                CloseExportManager();
            }
        }

        /// <summary>
        /// Funzione che ritorna la lista dei campi template da completare
        /// </summary>
        public (List<string>, ErrorExpotManager) LoadWordTemplate(string templateName)
        {
            (List<string>, ErrorExpotManager) retVal = (new List<string>(), ErrorExpotManager.None);

            // Reset so that a failed open leaves null and the TemplateNotLoaded branch runs,
            // rather than reading a template from an earlier call.
            _template = null;

            try
            {
                // TryOpenTemplate logs and swallows every error, so a missing, locked or
                // unreadable file shows up here only as _template staying null.
                TryOpenTemplate(templateName);

                if (_template != null)
                {
                    // Names are collected in document order. A field whose code has neither tag
                    // yields an empty string, and that empty string is still added to the list.
                    foreach (var o in _template?.Fields)
                    {
                        Field? f = o as Field;
                        if (f != null)
                        {
                            string fieldName = GetDocVariableName((Field)f);
                            retVal.Item1.Add(fieldName);
                        }
                    }

                    // For text boxes only the first field of each box is read; Word collections
                    // are 1-based, hence Fields[1]. Boxes without text are skipped.
                    foreach (var o in _template?.Shapes)
                    {
                        Shape? shape = o as Shape;
                        if (shape != null)
                        {
                            // HasText comes back from COM as an int, where any nonzero value means
                            // the box has text.
                            if (shape.TextFrame.HasText != 0)
                            {
                                if (shape.TextFrame.TextRange.Fields.Count > 0)
                                {
                                    string fieldName = GetDocVariableName(shape.TextFrame.TextRange.Fields[1]);
                                    retVal.Item1.Add(fieldName);
                                }
                            }
                        }
                    }
                }
                else
                    retVal.Item2 = ErrorExpotManager.TemplateNotLoaded;
            }
            finally
            {
                // Word is quit on success too, so the returned list of names is the only result of
                // this call.
                CloseExportManager();
            }

            return retVal;
        }

        /// <summary>
        /// The field is created over the whole range of a new blank document as a KEYWORDS field
        /// whose text is wrapped in [[ ]]. That is the same placeholder SetTemplateValues treats as
        /// unfilled, and the read of FormattedText sits inside the try so that a COM error there
        /// also shuts Word down.
        /// </summary>
        public object? GetField(string text)
        {
            Field? field = null;

            try
            {
                _doc = _word.Documents.Add();
                object fieldType = WdFieldType.wdFieldKeyWord;
                object textField = "[[" + text + "]]";

                field = _doc.Fields.Add(_doc.Range(), fieldType, textField);
                _ = field.Code.FormattedText;
            }
            catch
            {
                // On success the document stays open, so the returned field can be used; the caller
                // ends with CloseExportManager.
                CloseExportManager();
                throw;
            }

            return field;
        }

        /// <summary>
        /// Documents.Add builds a new document from the file at path, and SaveAs2 then writes it
        /// back over that same path. Characters is 1-based, and the field is inserted at that
        /// single character.
        /// </summary>
        public object? WriteOnWordByIndex(string path, string text, int index)
        {
            Field? field = null;
            try
            {
                _doc = _word.Documents.Add(path);
                Range campoAltezza = _doc.Content.Characters[index];
                if (campoAltezza != null)
                {
                    object fieldType = WdFieldType.wdFieldKeyWord;
                    object textField = "[[" + text + "]]";
                    field = _doc.Fields.Add(campoAltezza, fieldType, textField);
                    _doc.SaveAs2(path);
                }
            }
            finally
            {
                CloseExportManager();
            }

            return field;
        }

        /// <summary>
        /// Funzione di export dell'ambiente Word
        /// </summary>
        public string ExportOnWordByTemplate(ReportTemplateGeneral reportGeneral, List<ReportTemplate> reports, string saveasPath, string templatePath, bool saveOnPdf = false)
        {
            // Holds the Word output path, which is replaced by the PDF path when saveOnPdf is set.
            string retVal = saveasPath;
            Log.Debug("Begin");

            Document docTempSource = null;
            Document docTempIndex = null;

            try
            {
                //--------------------CARICO IL TEMPLATE DA UTILIZZARE coniene anche tabelle + eventuali bookmarks
                _doc = _word.Documents.Add(templatePath);
                //--------------------si caricano due documenti temporali (il documento di export viene copiato poi alla fine di tutte le operazioni)
                docTempSource = _word.Documents.Add();
                // Scratch documents hold clean copies of the sources and index blocks for
                // CopyTemplate to reuse. They are never saved and are discarded when
                // CloseExportManager quits Word.
                docTempIndex = _word.Documents.Add();

                //--------------------set dei campi generali comuni a TUTTI L'ENVIRONMENT
                SetGeneralInfo(reportGeneral);
                //--------------------si individua il range che corrisponde alla tabella delle sorgenti
                Range rangeSources = GetRangeSources();
                // Both ranges are measured after the general fill. Fields the general report could
                // not fill were emptied, and empty results still qualify in later passes.
                Range rangeIndexes = GetRangeIndexes();

                //--------------------se il range è valorizzato si copia su un documento temporaneo
                if (rangeSources.Start < rangeSources.End)
                {
                    // The copy goes through the system clipboard. A range whose Start is not below
                    // End skips this step, and the repeat loops make the same test before copying.
                    rangeSources.Copy();
                    //--------------------sul documento temporaneo si introduca la tabella
                    docTempSource.Range().Paste();
                }
                //--------------------idem per l'index ma con un documento specifico in maniera da fare ripetizioni di tabella
                if (rangeIndexes.Start < rangeIndexes.End)
                {
                    rangeIndexes.Copy();
                    docTempIndex.Range().Paste();
                }
                //--------------------si gestisca un solo report oppure piu' report
                if (reports.Count == 1 && reports[0] is ReportTemplateInsulation reportInsulation)
                {
                    // A single insulation report uses its partition for per-position index blocks
                    // and its equipment for a plain fill. If both are null, no report values are
                    // filled at all.
                    if (reportInsulation.Partition != null)
                    {
                        //--------------------se il report è di tipo partition si gestisceno i report per banda ottenuti da PARTITION
                        ManageMultipleIndexes(reports, docTempIndex, rangeIndexes);
                    }
                    if (reportInsulation.Equipment != null)
                    {
                        //--------------------set dei valori puri del report
                        SetTemplateValues(reportInsulation);
                    }
                }
                else
                {
                    // Every other case, including one non-insulation report, goes here. An empty
                    // list fills nothing.
                    ManageMultipleSources(reports, docTempSource, rangeSources);
                }

                // Subscript tags are converted only after all values are written, so tags that
                // arrive inside filled values are handled too.
                FormatPedix();

                // The Word file is saved first. The PDF goes next to it with the extension
                // swapped, so report.docx also yields report.pdf.
                _doc.SaveAs2(saveasPath);
                if(saveOnPdf)
                {
                    retVal = Path.ChangeExtension(saveasPath, "pdf");
                    _doc.SaveAs2(retVal, WdSaveFormat.wdFormatPDF);
                }
            }
            finally
            {
                // Closes without saving. On success the output was written above; on an exception
                // nothing is written.
                CloseExportManager();
            }

            Log.Debug("End");
            return retVal;
        }
        #endregion

        #region Clean Storage

        #endregion

        #region Metodi privati

        /// <summary>
        /// funzione che chiude il documento word ed elimina l'instanza aperta in precedenza
        /// </summary>
        public void CloseExportManager()
        {
            // Passed by ref as SaveChanges to both Close and Quit, so unsaved changes, including
            // the scratch documents, are dropped without a prompt.
            object save = false;
            if (_doc != null)
                _doc.Close(ref save, Type.Missing, Type.Missing);

            if (_template != null)
                _template.Close(ref save, Type.Missing, Type.Missing);

            // Word is quit and its COM object released. Every public method but GetField ends here,
            // so each ExportManager serves one operation.
            _word?.Quit(ref save, Type.Missing, Type.Missing);

           

            // Releasing the runtime wrapper drops .NET's reference to Word, so the quit process is
            // not kept alive by this object.
            if (_word != null && System.Runtime.InteropServices.Marshal.IsComObject(_word))
                System.Runtime.InteropServices.Marshal.ReleaseComObject(_word);
        }

        /// <summary>
        /// Gestisce piu' report ripetendo la tabella delle sorgenti per ciascuno
        /// </summary>
        /// <param name="reports"></param>
        /// <param name="docTempSource"></param>
        /// <param name="rangeSource"></param>
        /// <returns></returns>
        private int ManageMultipleSources(List<ReportTemplate> reports, Document docTempSource, Range rangeSource)
        {
            // start is the lowest field-result position SetTemplateValues will fill. It begins at
            // 0 so the first report sees the whole document, and after each copy it takes the
            // value CopyTemplate returns, so the next report skips fields before that point.
            int start = 0;

            // No copy follows the last report, so the block appears once per report. With three
            // reports the order is fill, copy, fill, copy, fill.
            for (int i = 0; i < reports.Count; i++)
            {
                //--------------------set dei valori puri del report
                SetTemplateValues(reports[i], start);

                //--------------------si deve gestire la copia del template con le sorgenti
                if ((i < reports.Count - 1) && (rangeSource.Start < rangeSource.End))
                {
                    try
                    {
                        start = CopyTemplate(docTempSource, i, BOOKMARK_SOURCE_BEGIN, BOOKMARK_SOURCE_END);
                    }
                    catch (Exception ex)
                    {
                        // A failed copy is logged and the loop goes on. start keeps its old value,
                        // so the next report fills from the previous position.
                        Log.Error(ex);
                        //--------------------se si  verificata una eccezione si posiziona il cursore all'inizio del documento temporaneo
                        docTempSource.Range().GoTo(WdGoToItem.wdGoToHeading, WdGoToDirection.wdGoToFirst);
                    }
                }
            }
            return start;
        }

        /// <summary>
        /// This only does something for a single insulation report. One index block is produced per
        /// entry of Partition.Indexes, taken in the collection's enumeration order.
        /// </summary>
        private void ManageMultipleIndexes(List<ReportTemplate> reports, Document docTempIndex, Range rangeIndexes)
        {
            int start = 0;
            if (reports.Count == 1)
            {
                if (reports[0] is ReportTemplateInsulation reportInsulation)
                {
                    for (int i = 0; i < reportInsulation.Partition.Indexes.Count; i++)
                    {
                        // The same report object is changed on each pass; the index and position
                        // name must be set before its values are read. i counts positions: each
                        // position's block details its own first index (the chosen one).
                        reportInsulation.IndexIndex = 0;
                        reportInsulation.PositionName = reportInsulation.Partition.Indexes.ElementAt(i).Key;

                        //--------------------set dei valori puri del report
                        SetTemplateValues(reports[0], start);

                        //--------------------si deve gestire la copia del template con le sorgenti
                        if ((i < reportInsulation.Partition.Indexes.Count - 1) && (rangeIndexes.Start < rangeIndexes.End))
                        {
                            try
                            {
                                start = CopyTemplate(docTempIndex, i, BOOKMARK_INDEX_BEGIN, BOOKMARK_INDEX_END, "table_index_perband_short");
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex);
                                //--------------------se si  verificata una eccezione si posiziona il cursore all'inizio del documento temporaneo
                                docTempIndex.Range().GoTo(WdGoToItem.wdGoToHeading, WdGoToDirection.wdGoToFirst);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A page break goes in before the last character of rangeAfter only if that character and
        /// the one after it are on the same page, so a range already ending at a page boundary gets
        /// no extra break. For example, if both are on page 3 a break is inserted; if the next one
        /// is on page 4, nothing happens.
        /// </summary>
        private void NuovaPagina(Range rangeAfter)
        {
            int end = rangeAfter.End - 1;
            Range range = _doc.Range(end, end);
            int startRange = range.Information[WdInformation.wdActiveEndPageNumber];

            if (end < _doc.Content.End)
            {
                Range rangeExtend = _doc.Range(end, end + 1);
                int endRange = rangeExtend.Information[WdInformation.wdActiveEndPageNumber];
                if (startRange == endRange)
                    range.InsertBreak(WdBreakType.wdPageBreak);
            }
        }

        /// <summary>
        /// Termina ogni processo WINWORD, con parametro : "/Automation " per la chiusura dei documenti
        /// </summary>
        /// <param name="processName"></param>
        private void CloseOldInstnances(string processName)
        {
            // Any error, such as access denied on one process, is logged and ends the loop, so the
            // remaining processes are not checked.
            try
            {
                Process[] processList = Process.GetProcessesByName(processName);
                foreach (Process p in processList)
                {
                    string? output = GetCommandLine(p);

                    // A null command line counts as no match, so that process is left running.
                    if ((output?.Contains("/Automation -Embedding") ?? false))
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                BaseLoggedLegacy.log.Error(ex);
            }
        }

        /// <summary>
        /// Funzione di apertura del template senza aprirlo in modo backgorund e aggirando l'eccezione 0x80070005
        /// </summary>
        /// <param name="templateName"></param>
        private void TryOpenTemplate(string templateName)
        {
            // Opening the file with FileShare.None and closing it at once checks that no other
            // process holds it. If it is locked, the IOException is logged and Word never opens
            // it. A missing file does nothing at all.
            try
            {
                if (File.Exists(templateName))
                {
                    File.Open(templateName, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
                    _template = _word.Documents.Open(templateName);
                }
            }
            catch (Exception ex)
            {
                BaseLoggedLegacy.log.Error(ex);
            }
        }

        /// <summary>
        /// Ritorna la linea di comando di invocazione per la chiusura dei documenti word istanze e non interfacciate
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private string? GetCommandLine(Process process)
        {
            // WMI is queried by process id. SingleOrDefault returns null when the process has
            // already exited, and a null CommandLine property also yields null.
            string? output = String.Empty;
            ManagementObjectSearcher searcher;
            searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id);

            using (searcher)
            using (ManagementObjectCollection objects = searcher.Get())
            {
                output = objects.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
            }
            return output;
        }

        /// <summary>
        /// Funzione che individua le posizioni de Begin e End dei bookmarks che riquadrano la tabella delle sorgenti
        /// </summary>
        /// <returns></returns>
        private Range GetRangeSources()
        {
            return GetRangeByBookmarks(BOOKMARK_SOURCE_BEGIN, BOOKMARK_SOURCE_END);
        }

        private Range GetRangeIndexes()
        {
            return GetRangeByBookmarks(BOOKMARK_INDEX_BEGIN, BOOKMARK_INDEX_END);
        }

        /// <summary>
        /// Funzione che per i campi singletons dell'ambinte stampa i dati del report general
        /// </summary>
        /// <param name="reportGeneral"></param>
        private void SetGeneralInfo(ReportTemplateGeneral reportGeneral)
        {
            // The general report runs through the full fill with start 0. Its LivelliAmbientali
            // count therefore also repeats the environment and level tables before any field is
            // filled.
            SetTemplateValues(reportGeneral);
        }

        /// <summary>
        /// Settaggio dei valori del singolo template di report
        /// </summary>
        /// <param name="report"></param>
        private void SetTemplateValues(ReportTemplate report, double start = 0)
        {
            //--------------------si deve copiare la tabella dell'analisi
            CopyAnalisiTable(report);
            //--------------------si deve copiare la tabella del livelli ambientali
            CopyLevelTable(report);

            //--------------------navigazione dei campi presenti
            foreach (var o in _doc?.Fields)
            {
                Field? f = o as Field;
                // Fields before start belong to blocks already filled by earlier reports. A field
                // with no result is skipped, because the lifted comparison with null is false.
                if (f != null && f?.Result?.Start >= start)
                {
                    //--------------------si controlli se il campo è un [[KURTPROP_....]]
                    if (string.IsNullOrEmpty(f.Result?.Text) || ((f.Result.Text.Contains("[[") && f.Result.Text.Contains("]]"))))
                    {
                        // A field counts as unfilled when its result is empty or still shows a [[
                        // ]] placeholder. Once a plain value is written it fails this test, so
                        // later passes leave it alone. An error on one field is logged and the
                        // loop moves on.
                        try
                        {
                            SetTemplateValue(f, report);
                        }
                        catch (Exception ex)
                        {
                            BaseLoggedLegacy.log.Error(ex);
                        }

                    }
                }
            }

            //--------------------NAVIGAZIONE DELLE CAssELLEE SHAPE 
            foreach (var o in _doc?.Shapes)
            {
                // Text boxes have neither the start filter nor the placeholder test. Every pass
                // rewrites the first field of every text box with the current report's value.
                try
                {
                    Shape? shape = o as Shape;
                    if (shape != null)
                    {
                        if (shape.TextFrame.HasText != 0)
                        {
                            // Only the first field of a text box is filled.
                            if (shape.TextFrame.TextRange.Fields.Count > 0)
                            {
                                Field f = shape.TextFrame.TextRange.Fields[1];
                                SetTemplateValue(f, report, shape);
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    BaseLoggedLegacy.log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Funzione che copia la tabella dell'ambiente ripetendola per ogni livello ambientale
        /// </summary>
        /// <param name="report"></param>
        private void CopyAnalisiTable(ReportTemplate report)
        {
            // These markers are found in field results, not bookmarks; GetRangeTable returns an
            // empty range when they are absent.
            var rangeTable = GetRangeTable("begin_environ_block", "end_environ_block");
            CopyTable(report, rangeTable);
        }

        private Range GetRangeTable(string blockStart, string blockEnd)
        {
            (int start, int end) ret = (0, 0);
            // Fields are scanned in document order. start takes the last begin marker seen before
            // the first end marker, and the loop stops at that end marker. For example, a begin
            // result at 100 and an end result ending at 450 give the range 100–450. With neither
            // marker both stay 0 and the range is empty.
            int i = 1;
            for (; i <= _doc.Fields.Count; i++)
            {
                if (!string.IsNullOrEmpty(_doc.Fields[i].Result?.Text))
                {
                    if (_doc.Fields[i].Result.Text.Contains(blockStart))
                    {
                        ret.start = _doc.Fields[i].Result.Start;
                    }
                    if (_doc.Fields[i].Result.Text.Contains(blockEnd))
                    {
                        ret.end = _doc.Fields[i].Result.End;
                        break;
                    }
                }
            }
            return _doc.Range(ret.start, ret.end);
        }

        /// <summary>
        /// Funzioen per il copy della tabella dei livelli ambientali (LAeq, LAFmax, ecc...)
        /// </summary>
        /// <param name="report"></param>
        private void CopyLevelTable(ReportTemplate report )
        {
            var rangeTable = GetRangeTable("begin_level_block", "end_level_block");
            CopyTable(report, rangeTable);
        }

        private void CopyTable(ReportTemplate report, Range? table)
        {
            // An empty or null range is skipped. Otherwise the table is pasted once per level
            // beyond the first, so 3 levels give 2 pastes, and 0 or 1 level gives none.
            if (table != null && table.Start != table.End)
            {
                table.Copy();
                Range range = _doc.Range(table.End, table.End);
                range.GoToNext(WdGoToItem.wdGoToLine);

                for (int i = 0; i < report.LivelliAmbientali.Count - 1; i++)
                {
                    range.Paste();
                    // Each copy goes at the collapsed end of the previous paste, so the copies
                    // follow one another in order.
                    range = _doc.Range(range.End, range.End);
                    range.GoToNext(WdGoToItem.wdGoToLine);
                }
            }
        }

        private void SetTemplateValue(Field f, ReportTemplate report, Shape shape = null)
        {
            Log.Debug($"Begin - {f.Code}");
            {
                // The variable name taken from the field code is the key passed to
                // report.GetField, which also returns the colors applied to the result.
                object? value = report.GetField(GetDocVariableName(f), out WdColor background, out WdColor foreground, out bool newVisible);

                Log.Debug($"value - {value}");

                if (value != null)
                {
                    //--------------------export valori scalari (stringa, double, int)
                    SetScalarValue(f.Result, value, background, foreground);

                    if (value is List<LegacyReportGrafico> bmpFigure)
                    {
                        AddImage(f, bmpFigure, shape);
                    }
                    if (value is LegacyReportTabella tabella)
                    {
                        AddTable(f.Result, tabella);
                    }
                    if (value is byte[] buffer)
                    {
                        AddExcel(f, buffer);
                    }
                    // Type is a flag set. With Tabella, the LAeq table replaces the field, the
                    // selection moves down a line, and fieldTr is cleared so that Eventi is pasted
                    // at the selection, below it. With only Eventi, Eventi is pasted at the field
                    // itself.
                    if(value is LegacyReportLAeqTR tabellaTR)
                    {
                        Field fieldTr = f;
                        if ((tabellaTR.Type & ReportLaeqTrType.Tabella) == ReportLaeqTrType.Tabella)
                        {
                            AddExcel(fieldTr, tabellaTR.ExcelLaeqTr); // sostituisco il campo con la tabella
                            _word.Selection.GoToNext(WdGoToItem.wdGoToLine);
                            fieldTr = null;
                        }
                        if ((tabellaTR.Type & ReportLaeqTrType.Eventi) == ReportLaeqTrType.Eventi)
                        {
                           AddExcel(fieldTr, tabellaTR.ExcelEventi);
                        }
                    }
                    if(value is LegacyObjectTable tabellaLegacy)
                    {
                        // Excel content is pasted as a table through a separate Excel instance;
                        // anything else is embedded as a Word OLE object.
                        if(tabellaLegacy.Type == ObjTableType.Excel)
                        {
                            AddExcel(f, tabellaLegacy.Tabella);
                        }
                        else
                        {
                            AddWord(f, tabellaLegacy.Tabella);
                        }
                    }
                    if(value is List<TableCell> table)
                    {
                        SetTableValues(table);
                    }
                }
                else
                {
                    // No value clears the result text, because "DEL" maps to empty. The emptied
                    // field still qualifies in later passes, so another report can fill it.
                    SetScalarValue(f.Result, "DEL");
                }
            }
            Log.Debug("End");
        }

        private void SetTableValues(List<TableCell> values)
        {
            // An empty list does nothing. The table is looked up first by bookmark, then through a
            // field in its header row at the first value's column.
            if (values.Count > 0)
            {
                string tableName = values[0].TableName;
                Table? table = NavigateToTableByBookmark(tableName);
                if (table == null )
                    table = GetTableFromField(tableName, values[0].ColIndex);

                if (table != null)
                {
                    // The table grows to one header row plus one row per value; existing extra
                    // rows are kept. Three values give at least 4 rows, filled in rows 2, 3 and 4,
                    // each at its own ColIndex.
                    while (table.Rows.Count < values.Count + 1)
                    {
                        table.Rows.Add();
                    }
                    for (int i = 0; i < values.Count; i++)
                    {
                        var cell = table.Rows[i + 2].Cells[values[i].ColIndex];
                        cell.Range.Text = values[i].Value;
                    }
                }
            }
        }
        private Table GetTableFromField(string tableName, int colIndex)
        {
            Table table = null;
            try
            {
                // Tables are 1-based, hence i + 1. Tables whose first row has fewer cells than
                // colIndex are skipped.
                for (int i = 0; i < _doc.Tables.Count; i++)
                {
                    if (_doc.Tables[i + 1].Rows.Count != 0)
                    {
                        if (_doc.Tables[i + 1].Rows[1].Cells.Count >= colIndex)
                        {
                            for (int j = 0; j < _doc.Tables[i + 1].Rows[1].Cells[colIndex].Range.Fields.Count; j++)
                            {
                                Field field = _doc.Tables[i + 1].Rows[1].Cells[colIndex].Range.Fields[j + 1];

                                if (field.Code?.Text?.Contains(tableName) == true)
                                {
                                    table = _doc.Tables[i + 1];
                                    // Clearing the code marks the header field as consumed, so
                                    // this table is not matched through it again.
                                    field.Code.Text = string.Empty;
                                    // break ends only the field loop. Scanning goes on through
                                    // later tables, and a later match replaces this one.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error is logged and the table found so far, or null, is returned.
                BaseLoggedLegacy.log.Error(ex);
            }

            return table;
        }

        /// <summary>
        /// An empty string leaves the result unchanged and "DEL" clears it. A double uses N1 in the
        /// current culture, so 1234.56 becomes 1,234.6 under en-US formatting. DateTime uses the
        /// short date-and-time pattern "g".
        /// </summary>
        private void SetScalarValue(Range? r, object value, WdColor background = WdColor.wdColorAutomatic, WdColor foreground = WdColor.wdColorAutomatic)
        {
            if (value is string text)
            {
                if(!string.IsNullOrEmpty(text))
                    r.Text = text == "DEL" ? string.Empty : text;
            }
            if (value is double d)
            {
                r.Text = d.ToString("N1");
            }
            if(value is int integer)
            {
                r.Text = integer.ToString();
            }
            if(value is DateTime date)
            {
                r.Text = date.ToString("g");
            }
            if(value is TimeSpan span)
            {
                r.Text = span.ToString();
            }
            if(value is bool ckeck)
            {
                r.Select();
                // The whole selected result is deleted and replaced by a Unicode symbol inserted
                // in the Aptos font: a checked ballot box for true, an empty square for false.
                _word.Selection.Delete(WdUnits.wdCharacter, 1); //cancello l'elemento selezionato
                string fontName = "Aptos";
                _word.Selection.InsertSymbol(ckeck ? 0x2611 : 0x25A1, fontName, true);
            }
            if(value is LegacyIntervalloDateTime interval)
            {
                r.Text = interval.ToString();
            }
            // wdColorAutomatic means leave the color as it is. Colors are applied last, whatever
            // the value type.
            if(background != WdColor.wdColorAutomatic)
            {
                r.Shading.BackgroundPatternColor = background;
            }
            if(foreground != WdColor.wdColorAutomatic)
            {
                r.Font.Color = foreground;
            }
        }

        private void AddTable(Range rng, LegacyReportTabella tbl)
        {
            rng.Select();

            // Tables.Add replaces the non-collapsed field range. Rows are the data rows, plus one
            // header row, plus one group row when HasGroup is set, so 5 data rows with groups give
            // 7 rows.
            var t = _doc.Tables.Add(rng, tbl.ObjTable.Count + 1 + (tbl.HasGroup ? 1 : 0), tbl.Columns.Count);
            int startInd = AddGroups(t, tbl);
            // startInd is the header row, 1 or 2; data rows start just below it.
            Row row = t.Rows[startInd];

            for (int i = 0; i < tbl.Columns.Count; i++)
            {
                row.Cells[i + 1].Range.Text = tbl.Columns[i].Header;
            }
            for (int rowInd = 0; rowInd < tbl.ObjTable.Count; rowInd++)
            {
                List<object> arrCells = tbl.ObjTable[rowInd];
                row = t.Rows[rowInd + startInd + 1];
                for (int ind = 1; ind <= tbl.Columns.Count; ind++)
                {
                    // Each data row must have at least as many entries as there are columns, or
                    // indexing throws.
                    row.Cells[ind].Range.Text = arrCells[ind - 1].ToString();
                }
            }
        }

        private int AddGroups(Table wordTable, LegacyReportTabella legacyTbl)
        {
            int startInd = 1;

            if (legacyTbl.HasGroup)
            {
                // Row 1 becomes the group header, which pushes the column headers down to row 2.
                startInd = 2;
                Row row = wordTable.Rows[1];
                for (int i = 0; i < legacyTbl.Gruppi.Count; i++)
                {
                    row.Cells[i + 1].Range.Text = legacyTbl.Gruppi[i].Header;
                    for (int j = 1; j < legacyTbl.Gruppi[i].NumCells; j++)
                    {
                        // Merging shrinks the row, so each group's header lands in cell i + 1. For
                        // groups A(3) and B(2) over 5 cells, A fills cell 1 and absorbs two cells,
                        // leaving three; B then fills cell 2 and absorbs one.
                        row.Cells[(i + 1) + 1].Merge(row.Cells[(i + 1)]);
                    }
                }
            }

            return startInd;
        }

        /// <summary>
        /// Selects the field, moves the selection down a line and deletes the field. The bytes are
        /// written to a temporary .doc file and embedded at the selection as an unlinked, non-icon
        /// OLE object, with an optional caption. The temporary folder is removed afterwards.
        /// </summary>
        private void AddWord(Field f, byte[] tabella, string didascalia = null) 
        {
            if (f != null) f.Select();
            _word.Selection.GoToNext(WdGoToItem.wdGoToLine);
            f.Delete(); // cancello il campo perché vado a sovrascrivere la tabella sul documento

            string outFolder = string.Empty;
            try
            {
                string temp = Utility.SaveOnTempFile(tabella, "doc", out outFolder);
                _word.Selection.InlineShapes.AddOLEObject("Word.Document.8", temp, false, false);

                if (!string.IsNullOrEmpty(didascalia))
                {
                    _word.Selection.InsertCaption(didascalia);
                }
            }
            finally
            {
                System.IO.Directory.Delete(outFolder, true);
            }
        }

        /// <summary>
        /// Each call starts and quits its own Excel instance. A null field pastes at the current
        /// selection.
        /// </summary>
        private void AddExcel(Field f, byte[] excelBuffer, string didascalia = null)
        {
            if (f != null) f.Select();

            Excel.Application xlApp = new Excel.Application();
            xlApp.DisplayAlerts = false;
            string outFolder = string.Empty;
            Excel.Workbook workbook = null;

            try
            {
                string temp = Utility.SaveOnTempFile(excelBuffer, "xlsx", out outFolder);
                workbook = xlApp.Workbooks.Open(temp);

                //imposta la larghezza delle colonne a 10
                (workbook.ActiveSheet as Excel.Worksheet).Columns.ColumnWidth = 10;

                dynamic xlSheet = workbook.ActiveSheet;

                xlSheet.Rows.Copy();

                // Arguments are LinkedToExcel true, WordFormatting true and RTF false.
                _word.Selection.PasteExcelTable(true, true, false);

                if (!string.IsNullOrEmpty(didascalia))
                {
                    _word.Selection.InsertCaption(didascalia);
                }

            }
            finally
            {
                // Cleanup runs in order: the workbook is closed, Excel is quit and its COM wrapper
                // released, then the temporary folder is deleted.
                if (workbook != null) workbook.Close();
                xlApp.Quit();
                if (System.Runtime.InteropServices.Marshal.IsComObject(xlApp))
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(xlApp);

                System.IO.Directory.Delete(outFolder, true);
            }
        }

        /// <summary>
        /// Converts through PNG in memory. OnLoad makes EndInit read the whole stream, so the image
        /// remains usable after the stream is disposed, and Freeze makes it immutable and usable
        /// across threads.
        /// </summary>
        private static BitmapSource? ConvertBitmapToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // Save the Bitmap to a MemoryStream as a PNG
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);

                // Create a BitmapImage from the MemoryStream
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }

        private void AddImage(Field f, List<LegacyReportGrafico> bmps)
        {
            log.Debug("Begin");
            f.Select();

            // Each bitmap goes through the clipboard and is pasted at the current selection, the
            // first one over the selected field. The picture is then selected and captioned
            // "Figura - " followed by its description, and the selection moves down a line for the
            // next image.
            for (int i = 0; i < bmps.Count; i++)
            {
                System.Windows.Clipboard.SetImage(ConvertBitmapToBitmapSource(bmps[i].Bitmap));
                Range paste = _word.ActiveDocument.Range(_word.Selection.Start, _word.Selection.End);
                paste.Paste();

                paste.Select();

                try
                {
                    _word.Selection.InsertCaption("Figura", " - " + bmps[i].Didascalia);
                    BaseLoggedLegacy.log.Debug(("insert: " + bmps[i].Didascalia));
                }
                catch (Exception ex)
                {
                    // A caption error is logged and the pasted image stays in place.
                    BaseLoggedLegacy.log.Error(ex);
                }

                _word.Selection.GoToNext(WdGoToItem.wdGoToLine);
            }
            log.Debug("End");
        }

        private Shape NewShapeGraphic(Shape shape, ref Field field)
        {
            // Anchoring is switched to page-relative for the measurement, so Top and Height are
            // page coordinates in points, and it is restored once the new box exists.
            var oldHorizontal = shape.RelativeHorizontalPosition;
            var oldVertical = shape.RelativeVerticalPosition;

            shape.RelativeHorizontalPosition = WdRelativeHorizontalPosition.wdRelativeHorizontalPositionPage;
            shape.RelativeVerticalPosition = WdRelativeVerticalPosition.wdRelativeVerticalPositionPage;

            // The copy goes below the original: top 100 and height 200 give a posTop of 330 and a
            // bottom of 560. This stays on the page if 560 is within the page height minus the
            // footer distance; otherwise the box moves to a new page.
            float posTop = shape.Top + shape.Height + OFFSET_SHAPE;

            object position = _word.Selection.Information[WdInformation.wdActiveEndPageNumber];
            float bottom = posTop + shape.Height + OFFSET_SHAPE;

            if (bottom > ((dynamic)_word.ActiveDocument.ActiveWindow.Panes[1].Pages)[position].Height - _word.ActiveDocument.Sections[1].PageSetup.FooterDistance)
            {
                posTop = NuovaPaginaDaSelezione(true);
            }

            Shape newShape = _word.ActiveDocument.Shapes.AddTextbox(Microsoft.Office.Core.MsoTextOrientation.msoTextOrientationHorizontal, shape.Left, posTop, shape.Width, shape.Height);

            shape.RelativeHorizontalPosition = oldHorizontal;
            shape.RelativeVerticalPosition = oldVertical;

            // The new box gets an empty field, returned through the ref parameter so the caller
            // can fill it.
            field = newShape.TextFrame.TextRange.Fields.Add(newShape.TextFrame.TextRange);

            return newShape;
        }

        private float NuovaPaginaDaSelezione(bool withBreak = false)
        {
            // With withBreak, a page break is inserted at the selection and the previous page is
            // used. The result is that page range's vertical position plus 10 points.
            Range range = _word.Selection.GoToNext(WdGoToItem.wdGoToPage);

            if (withBreak)
            {
                _word.Selection.InsertBreak(WdBreakType.wdPageBreak);
                range = _word.Selection.GoToPrevious(WdGoToItem.wdGoToPage);
            }

            return range.Information[WdInformation.wdVerticalPositionRelativeToPage] + 10;
        }

        /// <summary>
        /// DOCVARIABLE is checked before KEYWORDS, and a code with neither yields an empty string.
        /// For a code reading DOCVARIABLE followed by " «Nome» \* MERGEFORMAT", trimming whitespace
        /// and then the guillemets leaves Nome.
        /// </summary>
        private string GetDocVariableName(Field f)
        {
            string retVal = string.Empty;

            if (f != null)
            {
                if (f.Code?.Text != null)
                {
                    if (f.Code.Text.Contains(DOCVARIABLE_TAG))
                    {
                        retVal = CleanVariableName(f, DOCVARIABLE_TAG);
                    }
                    else if (f.Code.Text.Contains(KEYWORDS_TAG))
                    {
                        retVal = CleanVariableName(f, KEYWORDS_TAG);
                    }
                    retVal = retVal.Trim();

                    retVal = retVal.Trim('«');
                    retVal = retVal.Trim('»');
                }
            }



            return retVal;
        }

        /// <summary>
        /// The text starts one character after the tag. At least one character must follow that
        /// point, or the result is empty.
        /// </summary>
        private static string CleanVariableName(Field f, string tag)
        {
            string retVal = string.Empty;

            if (f != null)
            {
                int index = f.Code.Text.IndexOf(tag);
                if (f.Code.Text.Length > tag.Length + 1 + index)
                {
                    retVal = f.Code.Text.Substring(tag.Length + 1 + index);
                    index = retVal.IndexOf(MERGEFORMAT_TAG);
                    if (index != -1)
                    {
                        retVal = retVal.Substring(0, index);
                    }
                }
            }


            return retVal;
        }

        /// <summary>
        /// Converte un file pdf in docx tramite Word; se docx non è indicato si usa il percorso del pdf con estensione .docx
        /// </summary>
        /// <returns></returns>
        public static string GetDocxFromPdf(string pdf, string docx = null)
        {
            // Static and independent of _word: it opens its own Word instance, lets Word convert
            // the PDF on open, and saves in the default format.
            BaseLoggedLegacy.log.Debug("Begin");
            Application? word = null;

            string outDocx = String.Empty;

            try
            {
                word = new Application();
                word.DisplayAlerts = WdAlertLevel.wdAlertsNone;
                word.Documents.Open(pdf);
                outDocx = docx;
                if (string.IsNullOrEmpty(outDocx))
                    outDocx = System.IO.Path.ChangeExtension(pdf, ".docx");
                word.ActiveDocument.SaveAs2(outDocx);
            }
            catch (Exception ex)
            {
                // An error while opening returns an empty string. An error while saving still
                // returns the target path.
                BaseLoggedLegacy.log.Error(ex);
            }
            finally
            {
                if (word != null)
                {
                    word.Quit();
                }
            }

            BaseLoggedLegacy.log.Debug("End: " + outDocx);

            return outDocx;
        }

        /// <summary>
        /// Formatta come pedice il testo racchiuso tra '&lt;sub&gt;' e '&lt;/sub&gt;', rimuovendo i tag
        /// </summary>
        public void FormatPedix()
        {
            try
            {
                if (_doc == null)
                {
                    // Caught and logged below, so calling with no open document only writes a log
                    // entry.
                    throw new InvalidOperationException("Document is not open.");
                }
                int till = _doc.Content.End;

                Range range = _doc.Content;
                Find find = range.Find;

                find.ClearFormatting();
                find.Text = "<sub>";
                find.Forward = true;
                find.Wrap = WdFindWrap.wdFindStop;

                while (find.Execute())
                {
                    // After a successful Execute the range covers the found tag, so End is the
                    // first character after <sub>. The closing tag is searched from there.
                    int start = range.End;
                    range.Start = range.End;
                    find.Text = "</sub>";

                    if (find.Execute())
                    {
                        Range between = _doc.Range(start, range.Start);
                        string text = between.Text;
                        // The span is widened by the tag lengths, 5 for <sub> and 6 for </sub>,
                        // then overwritten with the inner text and set as subscript, so
                        // H<sub>2</sub>O becomes H2O with a subscript 2.
                        range.Start = between.Start - 5;
                        range.End = between.End + 6;
                        range.Text = text;
                        range.Font.Subscript = 1;

                        // The range is stretched to the saved end of the content so the next <sub>
                        // search covers the rest of the document.
                        range.End = till;
                        find.Text = "<sub>";
                    }
                }
            }
            catch (Exception ex)
            {
                BaseLoggedLegacy.log.Error(ex);
            }
        }
        #endregion
    }
}
