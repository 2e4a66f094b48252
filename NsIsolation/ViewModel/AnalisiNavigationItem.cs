/*
 * Represents one navigation entry of the isolation view, holding the main view model, display
 * texts and icon paths. Setting IconGlyphUnSelect derives both icon paths from one base path, and
 * SetIcon then swaps between them. Only IconGlyph raises change notification.
 */
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class AnalisiNavigationItem : MiriLia.NsUtility.ViewModelBase
    {
        public AnalisiNavigationItem(IsolationMainVM mainVM)
        {
            MainVM = mainVM;
        }
        public IsolationMainVM MainVM { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public string TemplateName { get; set; } = string.Empty;
        public string IconGlyphSelect { get; set;} = "/MiriLia.ResourceDictionaries;component/Images/Mortenera.png";

        private string _iconGlyph = "/MiriLia.ResourceDictionaries;component/Images/Mortenera.png";
        public string IconGlyph
        {
            get { return _iconGlyph; }
            set
            {
                _iconGlyph = value;
                OnPropertyChanged("IconGlyph");
            }
        }
        private string _iconGlyphUnSelect = null!;
        public string IconGlyphUnSelect
        {
            get { return _iconGlyphUnSelect; }
            set
            {
                // The base path gains suffixes, so "Images/X" gives "Images/X.png" for unselected
                // and "Images/X_rev.png" for selected.
                _iconGlyphUnSelect = value + ".png";
                IconGlyphSelect = value + "_rev.png";
                // Shows the unselected icon as soon as the base path is assigned.
                IconGlyph = _iconGlyphUnSelect;
            }
        }
        public void SetIcon(bool select ) {
            // Assigning IconGlyph raises the change notification that updates the icon.
            IconGlyph = select ? IconGlyphSelect : IconGlyphUnSelect;
        }

        public void ResetIcon()
        {
        }
    }
}
