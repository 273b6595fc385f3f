using log4net;

namespace CommunicationUnit
{
    /// <summary>
    /// Common logger class
    /// </summary>
    internal static class Logger
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Logger));

        public static ILog Log
        {
            get { return log; }
        }

        /// <summary>
        /// Init common logger for entire project.
        /// Logging is enabled by the LogEnabled setting; when it is not true, all output is switched off.
        /// The log4net configuration is read from the application configuration.
        /// </summary>
        public static void InitLogger()
        {
            bool logEnabled = false;
            bool.TryParse(Properties.Settings.Default.LogEnabled, out logEnabled);

            if (!logEnabled)
            {
                // The threshold is set before Configure runs; the LogEnabled setting parses only
                // "true" or "false", and any other value leaves logging off.
                log4net.LogManager.GetRepository().Threshold = log4net.LogManager.GetRepository().LevelMap["OFF"];
            }

            log4net.Config.XmlConfigurator.Configure();
        }
    }
}
