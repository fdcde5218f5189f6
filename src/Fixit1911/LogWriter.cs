/*
 * Collects timestamped lines in memory and, on Write, adds an end marker and appends everything to
 * a log file under the common application data folder, creating the folder first. The constructor
 * records the start line, so it precedes every Add.
 */
using System;
using System.IO;
using System.Text;

namespace Fixit1911
{
    public class LogWriter
    {
        StringBuilder _log = new StringBuilder();

        public LogWriter()
        {
            _log.AppendLine($"{DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")} : Fixit1911 Start -------------");
        }

        public void Add(string log)
        {
            // In this format string '/' and ':' are replaced by the current culture's date and
            // time separators.
            _log.AppendLine($"{DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")} : {log}");
        }

        public void Write()
        {
            string folder = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\RENRIZA Products\\RENRIZA Common Files\\Fix";
            string targetFile = $"{folder}\\Fixit1911.log";

            // The buffer is never cleared, so each Write appends every line gathered since
            // construction; Program calls it once.
            _log.AppendLine($"{DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")} : Fixit1911 End -------------");

            Directory.CreateDirectory(folder);
            // Appending keeps the lines of earlier runs in the same file.
            File.AppendAllText(targetFile, _log.ToString());
        }
    }
}
