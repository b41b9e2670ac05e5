/*
 * Appends timestamped, levelled lines to a text log file. The constructor resolves the file path
 * once. Each Info or Error call formats one line and appends it with File.AppendAllText, so the
 * file is reopened on every call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace L2AutoTradeBootstrap
{
    internal class BootstrapLogger
    {
        private readonly string _scope;
        private string _logFile;

        public BootstrapLogger(Type type)
            : this(type, null)
        {
        }

        public BootstrapLogger(Type type, string logFile)
        {
            try
            {
                _scope = type.FullName;
                if (logFile == null)
                {
                    // With no explicit file, logs go to My L2Dealer\Logs under the user's Personal
                    // folder, which is created if it is absent.
                    string myL2DealerDir = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        @"My L2Dealer\Logs"
                    );
                    Directory.CreateDirectory(myL2DealerDir);
                    logFile = Path.Combine(myL2DealerDir, "L2AutoTradeBootstrap.log");
                }
                _logFile = logFile;
            }
            catch (Exception ex)
            {
                // A failure here is only traced, so _logFile may stay unset; later Log calls then
                // fail inside their own try and are traced as well.
                Trace.TraceError(ex.ToString());
            }
        }

        public void Info(string format, params object[] args)
        {
            Log("INFO", format, args);
        }

        public void Error(string format, params object[] args)
        {
            Log("ERROR", format, args);
        }

        public void Error(Exception ex)
        {
            // Passing the exception as the argument to "{0}" keeps braces in its text from being
            // read as format items.
            Log("ERROR", "{0}", ex);
        }

        private void Log(string level, string format, params object[] args)
        {
            try
            {
                // The level is left-aligned in five characters so INFO and ERROR lines line up.
                // Any formatting or I/O error is sent to Trace and never reaches the caller.
                string line = string.Format("{0} [{1}] {2,-5} {3} - {4}\n",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff"),
                    Thread.CurrentThread.ManagedThreadId,
                    level,
                    _scope,
                    string.Format(format, args)
                );
                File.AppendAllText(_logFile, line);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }
    }
}
