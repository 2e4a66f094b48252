using log4net;

namespace MiriLia.NsModules.Legacy
{
    /// <summary>
    /// Logger of the legacy report classes: the static log for static and shared use, Log named after the
    /// derived type.
    /// </summary>
    public class BaseLoggedLegacy
    {
        public static ILog log { get; } = LogManager.GetLogger(typeof(BaseLoggedLegacy));

        public ILog Log => LogManager.GetLogger(GetType());
    }
}
