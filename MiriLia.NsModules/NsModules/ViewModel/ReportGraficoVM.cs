/*
 * Shows a saved report chart as an image with a caption and can export it to a file. The
 * constructor loads the screenshot from storage when the chart lacks one. It converts the
 * screenshot to a bitmap and shows a wait cursor while doing so.
 */
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;
using Path = System.IO.Path;

namespace MiriLia.NsModules.ViewModel
{
    public class ReportGraficoVM : ViewModelBase
    {
        private BitmapSource _bitmap;
        private RelayCommand _ExportImageCommand;
        private string _didascalia = string.Empty;

        public bool CanAccept { get { return true; } }

        public MainWindowViewModel MainVM { get; set; }


        /// <summary>
        /// The localized prefix is joined with the chart name, for example "&lt;prefix&gt; -
        /// Chart1".
        /// </summary>
        public string Header { get { return Utility.LoadString("ReportGraficoHeader") + " - " + Grafico.Name; } }
        public Db.ReportGrafico Grafico { get; set; }

        public BitmapSource Bitmap { get { return _bitmap; } set { _bitmap = value; OnPropertyChanged(nameof(Bitmap)); } }

        public string Didascalia { get { return _didascalia; } set { _didascalia = value; OnPropertyChanged(nameof(Didascalia)); } }

        public ReportGraficoVM(MainWindowViewModel mainVM, Db.ReportGrafico grafico)
        {
            this.MainVM = mainVM;
            MainVM.ComandiGrafici.WaitCursor(true);

            Grafico = grafico;

            // The fetched screenshot is stored on the chart object, so later views of the same
            // object skip the query. If none is found, Bitmap stays null and export is disabled.
            if (Grafico.ScreenShot == null)
            {
                Grafico.ScreenShot = Db.TimeSerie.GetReportScreenShot(grafico.Name, MainVM.CurrentProject.Id);
            }
            if (Grafico.ScreenShot != null)
            {
                Bitmap = Utility.ConvertToSource(Grafico.ScreenShot);
            }
            // An empty or null caption falls back to the chart name.
            Didascalia = string.IsNullOrEmpty(grafico?.Didascalia) ? grafico.Name : grafico.Didascalia;
            MainVM.ComandiGrafici.WaitCursor(false);
        }



        public RelayCommand ExportImageCommand
        {
            get
            {
                if (_ExportImageCommand == null)
                {
                    _ExportImageCommand = new RelayCommand(x =>
                    {
                        ExportImageCommand_Execute(x);
                    }, x =>
                    {
                        return ExportImageCommand_CanExecute(x);
                    });
                }
                return _ExportImageCommand;
            }
        }

        private void ExportImageCommand_Execute(object obj)
        {
            string filter = "BMP (*.bmp)|*.bmp|PNG (*.png)|*.png|JPEG (*.jpg)|*.jpg";
            // The suggested file name is the chart's stored caption, not the edited Didascalia
            // property. The dialog starts in the executable's folder.
            var path = Utility.GetSaveAsPath(Grafico.Didascalia, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), filter);
            if (!string.IsNullOrEmpty(path))
            {
                var ext = Path.GetExtension(path);
                // BMP is the default. Only the exact extensions ".png" and ".jpg" switch encoder,
                // so ".bmp" or any other extension is written as BMP.
                BitmapEncoder encoder = new BmpBitmapEncoder();
                switch (ext)
                {
                    case ".png": encoder = new PngBitmapEncoder(); break;
                    case ".jpg": encoder = new JpegBitmapEncoder(); break;
                }

                encoder.Frames.Add(BitmapFrame.Create(Bitmap));

                // FileMode.Create overwrites an existing file at the chosen path.
                using (var fileStream = new FileStream(path, FileMode.Create))
                {
                    encoder.Save(fileStream);
                }
            }
        }

        private bool ExportImageCommand_CanExecute(object obj)
        {
            return Bitmap != null;
        }
    }
}
