/*
 * Lazily creates two static log4net loggers, one named after this class and one named ServiceLog,
 * configuring log4net from the XML application configuration on each logger's first read.
 */
namespace time.track.utils
{
    public class Shared
    {
        private static log4net.ILog log;
        private static log4net.ILog serviceLog;

        public static log4net.ILog Log
        {
            get
            {
                if (log == null)
                {
                    log4net.Config.XmlConfigurator.Configure();
                    log = log4net.LogManager.GetLogger(typeof(Shared));
                }
                return log;
            }
        }
        public static log4net.ILog ServiceLog
        {
            get
            {
                if (serviceLog == null)
                {
                    // Each getter checks only its own field, so this configures log4net again even
                    // after Log was already read.
                    log4net.Config.XmlConfigurator.Configure();
                    serviceLog = log4net.LogManager.GetLogger("ServiceLog");
                }
                return serviceLog;
            }
        }
    }
}
