using log4net;
using log4net.Config;

namespace DRALEDEX.commcs
{
    /// <summary>The program's log, configured from the log4net section of App.config.</summary>
    public class LogHelper
    {
        public static readonly ILog log = Configure();

        private static ILog Configure()
        {
            XmlConfigurator.Configure();
            return LogManager.GetLogger("DRALEDEX");
        }
    }
}
