using System;
using System.Windows.Threading;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The members of the main view model that the environment screens use.
    /// </summary>
    public partial class MainWindowViewModel
    {
        private DispatcherTimer _licenseTimer;
        private bool _isLicensed;

        /// <summary>True while the licence grants the environment module.</summary>
        public bool IsLicensed { get => _isLicensed; private set { _isLicensed = value; OnPropertyChanged("IsLicensed"); } }

        /// <summary>Checks the licence now and then every minute until StopLicenseTick.</summary>
        public void StartLicenseTick()
        {
            if (_licenseTimer == null)
            {
                _licenseTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
                _licenseTimer.Tick += (s, e) => CheckLicense();
            }
            CheckLicense();
            _licenseTimer.Start();
        }

        public void StopLicenseTick()
        {
            _licenseTimer?.Stop();
        }

        private void CheckLicense()
        {
            IsLicensed = License.EnsAttivo(DateTime.Now);
            if (!IsLicensed)
                ShowInfo(ResourceDictionaries.Utility.LoadString("LicenzaNonValida"));
        }
    }
}
