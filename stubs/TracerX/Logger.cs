/*
 * Stand-in for the TracerX logging library, which no package registry serves. It keeps only the
 * members this program calls: a logger made for one log file, and Debug, Info and Error, each
 * written as one line with the time and level.
 */
using System;
using System.IO;
using System.Linq;

namespace TracerX
{
    public class Logger
    {
        private readonly string _logFile;
        private readonly object _sync = new object();

        /// <summary>
        /// Creates a logger that appends to logFile, creating its folder when missing.
        /// </summary>
        public Logger(string logFile)
        {
            _logFile = logFile;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logFile)));
        }

        public void Debug(params object[] message) { Write("DEBUG", message); }

        public void Info(params object[] message) { Write("INFO", message); }

        public void Error(params object[] message) { Write("ERROR", message); }

        /// <summary>
        /// A format followed by its arguments is formatted; any other parts are joined with a space.
        /// </summary>
        private void Write(string level, object[] message)
        {
            string text = message.Length > 1 && message[0] is string format && format.Contains("{0}")
                ? string.Format(format, message.Skip(1).ToArray())
                : string.Join(" ", message);
            lock (_sync)
            {
                File.AppendAllText(_logFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {text}{Environment.NewLine}");
            }
        }
    }
}
