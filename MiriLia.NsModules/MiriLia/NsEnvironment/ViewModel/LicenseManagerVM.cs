using System;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using NsUtility;

namespace MiriLia.NsEnvironment.ViewModel
{
    /// <summary>
    /// The user's sign-in at the licence server (CloudServer): the licence it grants goes to the main
    /// view model's License, and the licence check runs again.
    /// </summary>
    public class LicenseManagerVM : ViewModelBase
    {
        private readonly MainWindowViewModel _mainVM;

        public LicenseManagerVM(string cloudServer, string eMail, MainWindowViewModel mainVM)
        {
            CloudServer = cloudServer;
            EMail = eMail;
            _mainVM = mainVM;
        }

        public string CloudServer { get; set; }

        public string EMail { get; set; }

        /// <summary>Signs the user in; true when the licence grants the environment module.</summary>
        public bool SignIn(string password)
        {
            try
            {
                _mainVM.License.Login(new NoiseStudioUser { UserName = EMail, EMail = EMail, CloudServer = CloudServer }, password);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                _mainVM.ShowInfo(ex.Message);
            }
            _mainVM.StartLicenseTick();
            return _mainVM.IsLicensed;
        }
    }
}
