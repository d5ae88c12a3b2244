#region Using directives
using System;
using System.Configuration;
#endregion

namespace brideVo.Common
{
    /// <summary>
    /// Settings read once from the host's App.config. Fields, so that a host or a test may set them.
    /// </summary>
    public static class GenericConfigManager
    {
        /// <summary>
        /// When true, NesperAlert takes subscribers from the category's own list.
        /// </summary>
        public static bool BRIDEVO_NESPER_ALERTS_CHECK_SUBSCRIPTION = Convert.ToBoolean(ConfigurationManager.AppSettings["BRIDEVO_NESPER_ALERTS_CHECK_SUBSCRIPTION"]);

        /// <summary>
        /// When true, invalid messages are written to the message log.
        /// </summary>
        public static bool DB_MESSAGE_LOGGING_ENABLED = Convert.ToBoolean(ConfigurationManager.AppSettings["DB_MESSAGE_LOGGING_ENABLED"]);

        /// <summary>
        /// The message log's database: connectionStrings entry "MessageLog" with its providerName.
        /// </summary>
        public static ConnectionStringSettings MESSAGE_LOG_CONNECTION = ConfigurationManager.ConnectionStrings["MessageLog"];

        /// <summary>
        /// Path of the error log file.
        /// </summary>
        public static string ERROR_LOG_FILE = ConfigurationManager.AppSettings["ERROR_LOG_FILE"];
    }
}
