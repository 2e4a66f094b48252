/*
 * The constructor builds the window and binds it to a new view model over pars and mainVM;
 * ViewModel then hands callers that same object back.
 */
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsEnvironment.View
{
    /// <summary>Settings of the ISO 1996-2:2017 survey search of tonal components.</summary>
    public partial class ConfRicercaTonaliIso1996_2_2017View : OkCancelWindow
    {
        public ConfRicercaTonaliIso1996_2_2017View(RicercaTonaliSurveyParameters pars, MainWindowViewModel mainVM)
        {
            InitializeComponent();
            DataContext = new ConfRicercaTonaliIso1996_2_2017VM(pars, mainVM);
        }

        /// <summary>
        /// The cast throws InvalidCastException if DataContext is later set to an object of another
        /// type.
        /// </summary>
        public ConfRicercaTonaliIso1996_2_2017VM ViewModel => (ConfRicercaTonaliIso1996_2_2017VM)DataContext;
    }
}
