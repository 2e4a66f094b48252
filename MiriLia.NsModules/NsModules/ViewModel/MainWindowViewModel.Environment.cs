using System;
using System.Windows.Threading;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;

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

        /// <summary>Opens project in the program: it becomes the current project.</summary>
        public void ApriProgetto(NsProject project)
        {
            Projects.Add(project.Id);
            CurrentProject = project;
        }

        /// <summary>Stores the current project as it is now.</summary>
        public void SalvaProgetto()
        {
            using var session = TimeSerie.OpenSession();
            TimeSerie.SaveProject(CurrentProject.GetDbProject(), true, session);
        }

        private void CheckLicense()
        {
            IsLicensed = License.EnsAttivo(DateTime.Now);
            if (!IsLicensed)
                ShowInfo(ResourceDictionaries.Utility.LoadString("LicenzaNonValida"));
        }
    }
}
