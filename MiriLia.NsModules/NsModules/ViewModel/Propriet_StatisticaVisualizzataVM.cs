/*
 * Edits the colour, opacity and line weight of a displayed statistic. The values are copied from
 * the first entry of the view's Internal Color, Opacity and LineWeight collections. The OK command
 * writes them back to those same entries, so edits reach the view only when OK runs.
 */
using MiriLia.NsUtility;
using Newtonsoft.Json;
using System.Drawing;

namespace MiriLia.NsModules.ViewModel
{
    public class ProprietàStatisticaVisualizzataVM : ViewModelBase
    {
        private MainWindowViewModel _mainVM;

        private NsStatisticaView _asv;

        private RelayCommand _OkCommand;

        private int _opacity = 255;

        private Color _color = Color.Empty;

        private int _lineWeight = 1;

        public bool CanAccept { get { return true; } }

        public ProprietàStatisticaVisualizzataVM(MainWindowViewModel mainVM, NsStatisticaView sv)
        {
            _mainVM = mainVM;
            _asv = sv;
            // Only index 0 is read. Each of the three collections must therefore hold at least one
            // element, or indexing throws.
            Color = sv.Internal.Color[0];
            Opacity = sv.Internal.Opacity[0];
            LineWeight = sv.Internal.LineWeight[0];
        }

        public int Opacity { get { return _opacity; } set { _opacity = value; OnPropertyChanged(nameof(Opacity)); } }

        public Color Color { get { return _color; } set { _color = value; OnPropertyChanged(nameof(Color)); } }
        public int LineWeight { get { return _lineWeight; } set { _lineWeight = value; OnPropertyChanged(nameof(LineWeight)); } }

        /// <summary>
        /// The command is kept out of Json.NET serialization. It is created lazily on first access
        /// and then reused.
        /// </summary>
        [JsonIgnore]
        public RelayCommand OkCommand
        {
            get
            {
                if (_OkCommand == null)
                {
                    _OkCommand = new RelayCommand(x =>
                    {
                        OkCommand_Execute(x);
                    }, x =>
                    {
                        return OkCommand_CanExecute(x);
                    });
                }
                return _OkCommand;
            }
        }

        private void OkCommand_Execute(object obj)
        {
            _asv.Internal.Opacity[0] = Opacity;
            _asv.Internal.LineWeight[0] = LineWeight;
            _asv.Internal.Color[0] = Color;
        }
        private bool OkCommand_CanExecute(object obj)
        {
            return CanAccept;
        }
    }
}
