/*
 * Shows errors in a message box and writes errors and info lines to a log4net logger. The logger
 * is configured lazily, on first use, from the application's XML configuration. Both public
 * methods share the one static logger. A failure while configuring or writing is shown in a
 * message box instead of being thrown.
 */
using log4net;
using System;
using System.Windows.Forms;

namespace Pensionsplanung.BusinessLayer
{
    public class Log
    {
        private static ILog _log;

        public static void LogError(Exception ex)
        {
            // The dialog comes before the log write, so the caller is blocked until the user
            // dismisses it.
            MessageBox.Show(string.Format("Error: {0}; Stacktrace: {1}", ex.Message, ex.StackTrace));
            try
            {
                if (_log == null)
                {
                    ConfigureLog();
                }
                _log.Error(ex.Message + ": " + ex.StackTrace, ex);
            }
            catch(Exception ex2)
            {
                MessageBox.Show(string.Format("Error: {0}; Stacktrace: {1}", ex2.Message, ex2.StackTrace));
            }
        }

        private static void ConfigureLog()
        {
            log4net.Config.XmlConfigurator.Configure();
            _log = LogManager.GetLogger("Belmero");
        }

        public static void LogInfo(string info)
        {
            try
            {
                if (_log == null)
                {
                    ConfigureLog();
                }
                _log.Info(info);
            }catch(Exception exc)
            {
                MessageBox.Show(string.Format("Error: {0}; Stacktrace: {1}", exc.Message, exc.StackTrace));
            }
        }
    }
}
