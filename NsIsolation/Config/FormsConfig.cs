/*
 * Holds the isolation tab's form settings, and exposes the instance stored in the shared
 * configurator's main settings.
 */
namespace MiriLia.NsModules.NsIsolation.Config
{
    using MiriLia.NsModules.NsIsolation.ViewModel;

    /// <summary>
    /// Configurazione del tab su cui gira 
    /// </summary>
    public class FormsConfig
    {        

        public BuildingSettingsVM BuildingSettings { get; set; }

        /// <summary>
        /// Reads FormsConfigIsolation again on each access. The result is null when MainSettings2
        /// is null or the stored object is not a FormsConfig, so callers must check for null.
        /// </summary>
        public static FormsConfig IsolationFormsConfig
        {
            get
            {
                FormsConfig result = null;
                FormsConfig _isolationFormsConfig = Configurator.Instance.MainSettings2?.FormsConfigIsolation as FormsConfig;
                if (_isolationFormsConfig != null)
                {
                    result = _isolationFormsConfig;
                }
                return result;
            }
        }
    }        
}
