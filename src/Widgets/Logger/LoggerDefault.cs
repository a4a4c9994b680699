using System;
using System.IO;

namespace BrivaTec.Widgets.Logger
{
    /// <summary>
    /// Appends one line a call (time, level, text) to BrivaTec.log beside the executable. The lock
    /// is static, so every core in the process writes whole lines to the one file.
    /// </summary>
    public class LoggerDefault : ILogger
    {
        private static object _syncRoot = new object();
        private string _logPath = null;

        public void Open()
        {
            lock (_syncRoot)
            {
                _logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrivaTec.log");
                File.AppendAllText(_logPath, string.Empty);
            }
        }

        public void Close()
        {
            lock (_syncRoot)
            {
                _logPath = null;
            }
        }

        /// <summary>
        /// The text is formatted with args only when there are any; before Open or after Close
        /// nothing is written and false comes back.
        /// </summary>
        public bool Log(LoggerType ntype, string msg, params object[] args)
        {
            lock (_syncRoot)
            {
                if (_logPath == null)
                {
                    return false;
                }
                string text = (args != null && args.Length > 0) ? string.Format(msg, args) : msg;
                File.AppendAllText(_logPath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, ntype, text, Environment.NewLine));
                return true;
            }
        }
    }
}
