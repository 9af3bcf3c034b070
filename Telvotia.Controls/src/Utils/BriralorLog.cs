/*
 * Appends lines to text files in the application's base directory through a lazily created single
 * instance. LogError writes timestamped lines to Errors.txt.
 */
using System;
using System.IO;

namespace Telvotia
{
    public class BriralorLog
    {
        private static BriralorLog _instance;

        public static BriralorLog getInstance()
        {
            if (_instance == null)
            {
                _instance = new BriralorLog();
            }
            return _instance;
        }

        public void SimpleWriteToLogAppend(string strText, string strFileName, int iType, bool bWithDate)
        {
            string strPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strFileName);
            string strLine = (bWithDate ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " : "") + strText;
            // Locking on the instance serialises appends from threads sharing this logger, so
            // lines written within this process don't interleave.
            lock (this)
            {
                File.AppendAllText(strPath, strLine + Environment.NewLine);
            }
        }

        public void LogError(string strText)
        {
            SimpleWriteToLogAppend(strText, "Errors.txt", 0, true);
        }
    }
}
