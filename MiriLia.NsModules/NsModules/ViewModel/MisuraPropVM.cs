/*
 * Backs a property editor for one Misura, writing name, colour and line weight straight onto that
 * object, so edits take effect at once with no separate copy. Opacity and Color both sit on
 * Misura.Color, and each setter raises change notices for both so bound controls stay in step.
 * Picking a custom colour goes through the OpenCustomColor callback, which must be assigned before
 * the command can change anything.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;
using System;
using System.Drawing;

namespace MiriLia.NsModules.ViewModel
{
    public class MisuraPropVM : MainVMPartBase
    {
        #region members

        private MainWindowViewModel _mainVM;
        private Misura _misura;
        private string _title = string.Empty;

        #endregion
        #region Construction

        /// <summary>
        /// Misura must not be null, because the title is built from its Name right away.
        /// </summary>
        public MisuraPropVM(MainWindowViewModel mainVM, Misura misura) : base(mainVM)
        {
            _mainVM = mainVM;
            Misura = misura;
            this.Title = Utility.LoadString("PropMisuraHeader") + " " + Misura.Name;
        }
        #endregion

        #region properties

        /// <summary>
        /// True only when the name holds a non-whitespace character, so an empty or all-space name
        /// gives false.
        /// </summary>
        public bool CanAccept
        {
            get { return (!String.IsNullOrWhiteSpace(Misura.Name)); }
        }

        public String Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public Misura Misura
        {
            get { return _misura; }
            set
            {
                _misura = value;
                OnPropertyChanged("Misura");
            }
        }

        public int Opacity
        {
            get { return Misura.Color.A; }
            set
            {
                // Keeps red, green and blue and replaces only alpha. For example, colour
                // (255,10,20,30) with value 128 becomes (128,10,20,30). Values outside 0 to 255
                // make Color.FromArgb throw.
                Misura.Color = Color.FromArgb(value, Misura.Color);
                OnPropertyChanged("Opacity");
                OnPropertyChanged("Color");
            }
        }

        public Color Color
        {
            get { return Misura.Color; }
            set
            {
                Misura.Color = value;
                OnPropertyChanged("Color");
                OnPropertyChanged("Opacity");
            }
        }

        public int LineWeight
        {
            get { return Misura.LineWeight; }
            set
            {
                Misura.LineWeight = value;
                OnPropertyChanged("LineWeight");
            }
        }

        #endregion

        #region CustomColorCommand
        private RelayCommand _CustomColorCommand;

        public RelayCommand CustomColorCommand
        {
            get
            {
                if (_CustomColorCommand == null)
                {
                    _CustomColorCommand = new RelayCommand(CustomColorCommand_Execute, CustomColorCommand_CanExecute);
                }
                return _CustomColorCommand;
            }
        }

        private void CustomColorCommand_Execute(object obj)
        {
            // If no callback is set, or the callback returns null, the colour stays as it is.
            CustomColorViewModel res = OpenCustomColor?.Invoke(this.Color);
            if (res != null)
            {
                // Assigning through the Color property rather than the field raises both the Color
                // and Opacity notices.
                this.Color = System.Drawing.Color.FromArgb(
                    res.CurrentlyEditedColor.A,
                    res.CurrentlyEditedColor.R,
                    res.CurrentlyEditedColor.G,
                    res.CurrentlyEditedColor.B
                    );
            }
        }

        private bool CustomColorCommand_CanExecute(object obj)
        {
            return true;
        }
        public Func<Color, CustomColorViewModel> OpenCustomColor { get; set; }
        #endregion
    }
}
