/*
 * The program's log: one shared instance over log4net, configured from log4net.config beside the
 * exe. Each entry names the module and the function it comes from.
 */
using System;
using System.IO;
using log4net;

namespace GaldeVik.GeneralService
{
    public class Log4NetWrapper
    {
        private static readonly Log4NetWrapper instance = new Log4NetWrapper();
        private readonly ILog log;

        public static Log4NetWrapper Instance
        {
            get { return instance; }
        }

        private Log4NetWrapper()
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "log4net.config"));
            log = LogManager.GetLogger("GaldeVik");
        }

        public void LogInfo(string module, string func, string msg)
        {
            log.Info(module + "." + func + ": " + msg);
        }

        public void LogWarn(string module, string func, string msg)
        {
            log.Warn(module + "." + func + ": " + msg);
        }

        public void LogError(string module, string func, string msg)
        {
            log.Error(module + "." + func + ": " + msg);
        }
    }
}
