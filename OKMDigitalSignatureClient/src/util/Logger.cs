/*
 * One shared instance, reached through Instance, whose path, name, level and message-box setting
 * are changed by its setter methods between log calls. Each level method checks the current level
 * and passes the line to write, which appends it to the file under a lock.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace com.quasato.util
{
    /// <summary>
    /// Writes the log lines to path\name.log. Level 1 logs errors only, 2 adds info and 3 adds
    /// debug. With message boxes enabled, each error is also shown to the user after it is written.
    /// </summary>
    public class Logger
    {
        public static readonly Logger Instance = new Logger();

        private readonly object padlock = new object();
        private string logPath = AppDomain.CurrentDomain.BaseDirectory;
        private string logName = "DigitalSignature";
        /// <summary>
        /// Starts at 3, so every level is logged until changeLogLevel lowers it; 0 or less writes
        /// nothing.
        /// </summary>
        private int logLevel = 3;
        private bool messageBox = false;

        private Logger()
        {
        }

        public void changeLogPath(string path)
        {
            logPath = path;
        }

        public void changeLogName(string name)
        {
            logName = name;
        }

        public void changeLogLevel(int level)
        {
            logLevel = level;
        }

        public void enableMessageBox(bool enable)
        {
            messageBox = enable;
        }

        public void debug(string msg)
        {
            if (logLevel >= 3) write("DEBUG", msg);
        }

        public void info(string msg)
        {
            if (logLevel >= 2) write("INFO", msg);
        }

        public void error(string msg)
        {
            if (logLevel >= 1) write("ERROR", msg);
            // The message box does not depend on the level, so errors are still shown when the
            // level is 0.
            if (messageBox) MessageBox.Show(msg, logName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void error(string msg, Exception ex)
        {
            if (logLevel >= 1) write("ERROR", msg + " " + ex);
            if (messageBox) MessageBox.Show(msg + " " + ex.Message, logName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void write(string level, string msg)
        {
            // The lock keeps appends from several threads of this process from interleaving; it
            // does not cover other processes writing the same file.
            lock (padlock)
            {
                // Each call opens, appends and closes the file, creating it when absent, but the
                // folder must already exist. Lines hold the local date and time, the level and the
                // message, in UTF-8 without a byte order mark.
                File.AppendAllText(Path.Combine(logPath, logName + ".log"), string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, level, msg, Environment.NewLine), new UTF8Encoding(false));
            }
        }
    }
}
