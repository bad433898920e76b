/*
 * Gives callers a log4net logger named after their own source file path.
 */
using log4net;
using System.Runtime.CompilerServices;

namespace Logs
{
    public class LogHelper
    {
        public static ILog GetLogger([CallerFilePath] string filename = "")
        {
            return LogManager.GetLogger(filename);
        }
    }
}
