using log4net;
using log4net.Config;

namespace MiriLia.NsUtility
{
    /// <summary>
    /// Base of the logged classes: a static logger for static code and callers that write
    /// BaseLogged.log, and the same logger per instance as Log.
    /// </summary>
    public class BaseLogged
    {
        public static ILog log { get; } = LogManager.GetLogger(typeof(BaseLogged));

        public ILog Log => log;

        /// <summary>
        /// Configures log4net from log4net.config next to the program if present, otherwise
        /// with the basic console configuration.
        /// </summary>
        public static void Init()
        {
            var repository = LogManager.GetRepository(typeof(BaseLogged).Assembly);
            var file = new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config"));
            if (file.Exists)
            {
                XmlConfigurator.Configure(repository, file);
            }
            else
            {
                BasicConfigurator.Configure(repository);
            }
        }
    }
}
