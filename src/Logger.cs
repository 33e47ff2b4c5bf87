/*
 * Exposes one static log4net logger named LOGGER, and InitLogger loads its settings from the
 * application configuration file.
 */
using System.Xml.Serialization;


namespace GarvoLin
{
    using log4net;
    public static class Logger
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger("LOGGER");

        public static log4net.ILog Log
        {
            get { return log; }
        }

        //метод инициализации Log4Net
        public static void InitLogger()
        {       
            log4net.Config.XmlConfigurator.Configure();
        }
    }
}
