/*
 * Derives from the main window view model only so tests can call two of its base methods. Each
 * public wrapper passes its arguments to the base method and returns that method's boolean result
 * unchanged.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    public class TestableMainWindowViewModel : MainWindowViewModel
    {
        // Test helper to expose ShouldOpenNewVista
        public bool TestShouldOpenNewVista(NsVista vista)
        {
            return base.ShouldOpenNewVista(vista);
        }

        // Test helper to expose CreateAndAddNewVista
        public bool TestCreateAndAddNewVista(NsVista vista, TimeHistory serie, bool ignoraRisultati)
        {
            return base.CreateAndAddNewVista(vista, serie, ignoraRisultati);
        }
    }
}
