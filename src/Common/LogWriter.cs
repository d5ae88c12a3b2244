#region Using directives
using System;
using System.IO;
#endregion

namespace brideVo.Common
{
    /// <summary>
    /// Writes to the error log file named by <see cref="GenericConfigManager.ERROR_LOG_FILE"/>.
    /// </summary>
    public static class LogWriter
    {
        /// <summary>
        /// Appends one entry with the time, the source file, the subject, the method and the error.
        /// </summary>
        public static void WriteErrorLog(string sFile, string sSubject, string sMethod, string sError)
        {
            File.AppendAllText(GenericConfigManager.ERROR_LOG_FILE, DateTime.Now + " | " + sFile + " | " + sSubject + " | " + sMethod + " | " + sError + Environment.NewLine);
        }
    }
}
