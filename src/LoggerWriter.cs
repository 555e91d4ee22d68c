/*
 * A TextWriter that turns each write of a character buffer into an Info entry on a named NLog
 * logger; startup installs instances of it for stdout, stderr and debug/trace output.
 */
using System.IO;
using System.Text;
using NLog;

namespace WELNEVEL.NAVIS
{
    public class LoggerWriter : TextWriter
    {
        Logger _logger;

        public LoggerWriter(string loggerName)
        {
            _logger = LogManager.GetLogger(loggerName);
        }

        public override Encoding Encoding
        {
            get { return Encoding.Default; }
        }

        public override void Write(char[] buffer, int index, int count)
        {
            base.Write(buffer, index, count);
            OnReceive(buffer, index, count, false);
        }

        public override void WriteLine(char[] buffer, int index, int count)
        {
            // The line ending is added here, because the buffer does not contain it.
            OnReceive(buffer, index, count, true);
        }

        private void OnReceive(char[] buffer, int index, int count, bool eol)
        {
            // Each call logs its own chunk without buffering, so text written in pieces becomes
            // several entries; the IsInfoEnabled check skips building the string when Info is off.
            if (_logger.IsInfoEnabled) _logger.Info(new string(buffer, index, count) + (eol ? NewLine : string.Empty));
        }
    }
}
