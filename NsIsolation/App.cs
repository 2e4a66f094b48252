/*
 * Starts the WPF application. It fixes the UI culture, chooses a Telerik theme from the
 * GlobalTheme resource, initialises BaseLogged and loads the modules. Between these stages it
 * writes timestamped Event Log entries, then hands over to the base startup.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Telerik.Windows.Controls;

using MiriLia.NsUtility;

namespace NsIsolation
{
    /// <summary>
    /// Interaction logic for App.cs
    /// </summary>
    public partial class App : Application
    {

        public NsUtility.NoiseStudioUser LoggedUser { get; set; }
        protected override void OnStartup(StartupEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // To correctly render the UI during design-time 
                CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("en-US");
            }

            // The tick values in entries 1000, 1001 and 1003 let the time spent between startup
            // stages be compared.
            EventLog.WriteEntry(".NET Runtime", "Start - " + DateTime.Now.Ticks, EventLogEntryType.Information, 1000);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");


            // The as-cast yields null when the resource is missing or not a string, which skips
            // the switch, and an unmatched name leaves the theme unchanged.
            string themeName = this.Resources["GlobalTheme"] as string;
            if (themeName != null)
            {
                switch (themeName)
                {
                    case "Crystal Light":
                        StyleManager.ApplicationTheme = new CrystalTheme();

                        break;

                    case "Windows8":
                        StyleManager.ApplicationTheme = new Windows8Theme();
                        break;

                }
            }

            BaseLogged.Init();

            //to set up the theme
            StyleManager.ApplicationTheme = new Windows8Theme();

            EventLog.WriteEntry(".NET Runtime", "LoadModules - " + DateTime.Now.Ticks, EventLogEntryType.Information, 1001);


            MiriLia.NsModules.Model.Analisi.LoadModules();


            EventLog.WriteEntry(".NET Runtime", "StartUp - " + DateTime.Now.Ticks, EventLogEntryType.Information, 1003);

            // Called last, so the base startup handling runs only after the modules have loaded.
            base.OnStartup(e);

        }

    }
}
