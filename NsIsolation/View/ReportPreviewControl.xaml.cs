/*
 * Hosts the report preview: on load it binds a PDF viewer to the active report's PDF preview file,
 * lends the report two callbacks that render plots to bitmaps, and may compile the document. Each
 * plot callback opens a temporary window on the UI thread, then on a pool thread waits up to ten
 * seconds on the main view model's BarsDrawn handle, and finally returns to the dispatcher to
 * capture the bitmap and close the window. The save buttons copy an already generated PDF or DOCX
 * preview to a path the user picks, then open it. The OnApriReport flag is cleared after each
 * load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using MiriLia.NsModules.NsIsolation.ViewModel;
    using MiriLia.NsModules.Configurazione;
    using MiriLia.NsModules.ResourceDictionaries;
    using MiriLia.NsModules.ResourceDictionaries.Converter;
    using Task = System.Threading.Tasks.Task;
    using MiriLia.NsModules.Db;
    using MiriLia.NsModules.NsIsolation.Model;
    using ViewModel.Indexes;
    using MiriLia.NsUtility;
    using Bitmap = System.Drawing.Bitmap;
    using PlotEquipmentView = MiriLia.NsIsolation.View.ReportEquipmentPlotView;

    /// <summary>
    /// Logica di interazione per ReportPreviewControl.xaml
    /// </summary>
    public partial class ReportPreviewControl : UserControl, IReportPreviewControl
    {
        private readonly BaseLogged _log = new BaseLogged();
        private string _htmlText = string.Empty;

        /// <summary>
        /// The Tag of the RadPane hosting this control if it is a string, otherwise an empty
        /// string.
        /// </summary>
        public string ReportId => (this.Parent as RadPane)?.Tag as string ?? string.Empty;

        public ReportPreviewControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The window is shown on the calling UI thread; the wait runs on a pool thread so the UI
        /// thread stays free to render it. The wait's result is not checked, so after ten seconds
        /// the capture goes ahead even without a signal.
        /// </summary>
        private System.Threading.Tasks.Task<Bitmap?> GetIndexPlot(IsolationMainVM mainVM, IBuildingReport partition, SourcePosition position, IndexElement index)
        {
            var dlg = new ReportPlotView(mainVM, partition, position, index);
            dlg.Show();
            return Task.Run(() =>
            {
                mainVM.BarsDrawn.WaitOne(10000);
                Bitmap? bmp = null;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (dlg.DataContext is IndexesPlotVM vm && vm.Plot is not null)
                    {
                        // The width allows 5 pixels per band plus 21, e.g. 30 bands give 171. The
                        // height allows 20 pixels per tick interval between the Y extremes plus
                        // 25, e.g. min 0, max 80 and tick space 10 give 8 * 20 + 25 = 185.
                        var width = 5 * vm.Bands.Count + 21;
                        var sp = vm.Plot.GetTicksSpace(false);
                        var (min, max) = vm.Plot.GetMinMaxY();
                        var height = ((max - min)/sp)*20 + 25;
                        bmp = vm.Plot.GetCurrentBitmap(width, height);
                    }
                    // The window is closed whether or not a bitmap was taken; the result is null
                    // when the DataContext is not an IndexesPlotVM or it has no Plot.
                    dlg.Close();
                });
                return bmp;
            });
        }

        /// <summary>
        /// Same wait-then-capture sequence, with the window minimized after showing. The finally
        /// block closes it even when the capture throws, and the exception then surfaces through
        /// the returned task.
        /// </summary>
        private System.Threading.Tasks.Task<Bitmap?> GetEquipmentPlot(IsolationMainVM mainVM, SpectreValue sv, BuildingEquipment be)
        {
            var dlg = new PlotEquipmentView(mainVM, sv, be);
            dlg.Show();
            dlg.WindowState = WindowState.Minimized;
            return Task.Run(() =>
            {
                try
                {
                    mainVM.BarsDrawn.WaitOne(10000);
                    Bitmap? bmp = null;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        bmp = dlg.GetBitmap();
                    });
                    return bmp;
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        dlg.Close();
                    });
                }

            });
        }

        /// <summary>
        /// Because the handler is async void, the try block is what keeps exceptions from
        /// CompileDocument from escaping.
        /// </summary>
        private async void PdfViewer_Loaded(object sender, RoutedEventArgs e)
        {
            _log.Log.Debug("Begin");
            try
            {
                if (sender is RadPdfViewer pdfViewer
                    && this.DataContext is IsolationMainVM mainVM
                    && mainVM.ReportAttivo is not null)
                {
                    // The Reports indexer key is the unit id followed directly by the building
                    // report id as text, e.g. "U1" and "7" give "U17"; the converter turns the
                    // stored preview path into a PDF document source.
                    pdfViewer.SetBinding(RadPdfViewer.DocumentSourceProperty,
                        new Binding()
                        {
                            Path = new PropertyPath($"Reports[{mainVM.ReportAttivo.Unit.Id}{mainVM.ReportAttivo.BuildingReport.Id}].PdfPreview"),
                            Converter = new PathToPdfDocSource(),
                            Mode = BindingMode.TwoWay
                        });

                    // The callbacks are installed before CompileDocument so compilation can render
                    // plots through this control.
                    mainVM.ReportAttivo.GetIndexPlot = this.GetIndexPlot;
                    mainVM.ReportAttivo.GetEquipmentPlot = this.GetEquipmentPlot;
                    mainVM.ShowCursorsTab = false;
                    if (mainVM.ProjectVM.Report.OnApriReport)
                    {
                        await mainVM.ReportAttivo.CompileDocument();
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }

            // The flag is cleared even when loading failed or there was no active report, so
            // loading the pane again does not recompile unless the flag is set anew.
            if (this.DataContext is IsolationMainVM isolationMainVm)
            {
                isolationMainVm.ProjectVM.Report.OnApriReport = false;
            }

            _log.Log.Debug("End");
        }

        /// <summary>
        /// Starts in the last used folder, or the executable's folder if none is recorded; nothing
        /// happens if the user cancels the dialog or the preview file does not exist.
        /// </summary>
        private void SaveOnPdf_Click(object sender, RoutedEventArgs e)
        {
            _log.Log.Debug("Begin");
            try
            {
                if (this.DataContext is IsolationMainVM vm)
                {
                    var filter = "PDF (*.pdf)|*.pdf";
                    var usedFile = Configurator.Instance.GetLastUsedFile(SaveFileNameType.ReportPdf);
                    var dir = !string.IsNullOrEmpty(usedFile?.Dir) ? usedFile.Dir : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    if (dir is not null)
                    {
                        var path = Utility.GetSaveAsPath(usedFile?.Name ?? string.Empty, dir, filter);
                        if (!string.IsNullOrEmpty(path))
                        {
                            if (!string.IsNullOrEmpty(vm.ReportAttivo?.PdfPreview) && File.Exists(vm.ReportAttivo.PdfPreview))
                            {
                                // The chosen path is recorded as last used just before the copy,
                                // and the copy overwrites any existing file.
                                Configurator.Instance.AddLastUsedFile(SaveFileNameType.ReportPdf, path);
                                File.Copy(vm.ReportAttivo.PdfPreview, path, true);
                                vm.ShowInfo(string.Format(Utility.LoadString("ReportSavedOnFile"), path));
                                IO.OpenFile(path);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }

            _log.Log.Debug("End");
        }
        
        /// <summary>
        /// Reads the last used entry straight from the settings dictionary and, unlike the PDF
        /// variant, does not record the chosen path.
        /// </summary>
        private void SaveOnWord_Click(object sender, RoutedEventArgs e)
        {
            _log.Log.Debug("Begin");
            try
            {
                if (this.DataContext is IsolationMainVM vm)
                {
                    var filter = "Docx (*.docx)|*.docx";
                    var usedFile =
                        Configurator.Instance.MainSettings2.LastUsedFiles.GetValueOrDefault(SaveFileNameType.ReportWord);
                    var dir = !string.IsNullOrEmpty(usedFile?.Dir) ? usedFile.Dir : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    if (dir is not null)
                    {
                        var path = Utility.GetSaveAsPath(usedFile?.Name ?? string.Empty, dir, filter);
                        if (!string.IsNullOrEmpty(path))
                        {
                            if (!string.IsNullOrEmpty(vm.ReportAttivo?.WordPreview) && File.Exists(vm.ReportAttivo.WordPreview))
                            {
                                File.Copy(vm.ReportAttivo.WordPreview, path, true);
                                vm.ShowInfo(string.Format(Utility.LoadString("ReportSavedOnFile"), path));
                                IO.OpenFile(path);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }

            _log.Log.Debug("End");
        }
    }
}
