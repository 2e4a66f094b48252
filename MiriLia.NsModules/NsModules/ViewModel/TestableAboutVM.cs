/*
 * Subclass that exposes the protected LoadAvailableUpdates through a public method, so tests can
 * run the update check directly.
 */
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.ViewModel
{ 
    public class TestableAboutVM : AboutVM
    {
        public TestableAboutVM(MainWindowViewModel mainVM) : base(mainVM) { }
    
        public void TestLoadAvailableUpdates()
        {
            this.LoadAvailableUpdates();    
        }
    }
}
