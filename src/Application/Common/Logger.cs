using System;
using System.Diagnostics;

namespace FASTER.Application.Common
{
    /// <summary>
    /// Writes log lines through System.Diagnostics.Trace; the listeners in the configuration file keep them
    /// </summary>
    public static class Logger
    {
        public static void Status(string message)
        {
            Write("Status", message);
        }

        public static void Warning(string format, params object[] args)
        {
            Write("Warning", string.Format(format, args));
        }

        public static void Error(Exception ex)
        {
            Write("Error", ex.ToString());
        }

        public static void Error(string message)
        {
            Write("Error", message);
        }

        public static void RegressionTest(string message)
        {
            Write("RegressionTest", message);
        }

        private static void Write(string category, string message)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, message), category);
        }
    }

    /// <summary>
    /// Logs an exception with the text that tells where it happened
    /// </summary>
    public class ExceptionHandler
    {
        public void LogException(Exception ex, string message)
        {
            Logger.Error(message + Environment.NewLine + ex);
        }
    }
}
