using System.Windows;
using MiriLia.NsUtility;
using Telerik.Windows.Controls;

namespace NsEnvironment
{
    /// <summary>
    /// The environment program: sets the theme, starts the log and loads the analysis modules
    /// before the main window (StartupUri) opens, as NsIsolation's App does.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            switch (Resources["GlobalTheme"] as string)
            {
                case "Crystal Light":
                    StyleManager.ApplicationTheme = new CrystalTheme();
                    break;
                case "Windows8":
                    StyleManager.ApplicationTheme = new Windows8Theme();
                    break;
            }
            BaseLogged.Init();
            MiriLia.NsModules.Model.Analisi.LoadModules();
            base.OnStartup(e);
        }
    }
}
