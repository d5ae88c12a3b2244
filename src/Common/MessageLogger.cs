/*
 * Records a message's status as one row of table MessageLog through ADO.NET's DbProviderFactories,
 * so the database engine is whichever provider the MessageLog connection entry names; the tests
 * use SQLite. Each call opens its own connection, runs CREATE TABLE IF NOT EXISTS, then a
 * parameterised INSERT, and disposes everything. No state is kept between calls.
 */
#region Using directives
using System;
using System.Configuration;
using System.Data.Common;
using brideVo.BaseClassesNStructs;
#endregion

namespace brideVo.Common
{
    /// <summary>
    /// Writes to table MessageLog in the database of <see cref="GenericConfigManager.MESSAGE_LOG_CONNECTION"/>.
    /// </summary>
    public static class MessageLogger
    {
        #region Private Variable Declaration

        /// <summary>
        /// Times are stored as TEXT and the boolean InboundMessage as INTEGER. sInsert names its
        /// columns, so the column order here need not match it.
        /// </summary>
        private const string sCreateTable = "CREATE TABLE IF NOT EXISTS MessageLog (RecDateTime TEXT, MessageCatCode TEXT, GroupId TEXT, UserId TEXT, ChannelId INTEGER, Subject TEXT, MessageContent TEXT, ThirdPartySender TEXT, PreferredSMSVendor INTEGER, Status INTEGER, Remarks TEXT, ProcessedTime TEXT, InboundMessage INTEGER)";
        private const string sInsert = "INSERT INTO MessageLog (RecDateTime, MessageCatCode, GroupId, UserId, ChannelId, Subject, MessageContent, ThirdPartySender, PreferredSMSVendor, Status, Remarks, ProcessedTime, InboundMessage) VALUES (@RecDateTime, @MessageCatCode, @GroupId, @UserId, @ChannelId, @Subject, @MessageContent, @ThirdPartySender, @PreferredSMSVendor, @Status, @Remarks, @ProcessedTime, @InboundMessage)";

        #endregion

        #region Public Methods

        /// <summary>
        /// Inserts one row into MessageLog, creating the table when it is missing.
        /// </summary>
        /// <param name="oMessage">The message to log</param>
        /// <param name="iStatus">An <see cref="enumMessageStatus"/> value</param>
        /// <param name="sRemarks">Why the message has this status</param>
        /// <param name="sProcessedTime">When the message was processed</param>
        /// <param name="bInboundMessage">True when the row stands for the message as received, not for one delivery</param>
        public static void InsertMessageLog(brideVoOutBoundMessage oMessage, int iStatus, string sRemarks, string sProcessedTime, bool bInboundMessage)
        {
            // This setting is read on every call, so a test that replaces
            // GenericConfigManager.MESSAGE_LOG_CONNECTION takes effect at once. If the entry is
            // null, the call fails at oSettings.ProviderName with a NullReferenceException.
            ConnectionStringSettings oSettings = GenericConfigManager.MESSAGE_LOG_CONNECTION;

            // GetFactory throws for a provider name that is not registered with
            // DbProviderFactories.
            using (DbConnection oConnection = DbProviderFactories.GetFactory(oSettings.ProviderName).CreateConnection())
            {
                oConnection.ConnectionString = oSettings.ConnectionString;
                oConnection.Open();

                using (DbCommand oCommand = oConnection.CreateCommand())
                {
                    // The table is created before the insert, so the first call against an empty
                    // database file still works. Later calls leave the existing table untouched.
                    oCommand.CommandText = sCreateTable;
                    oCommand.ExecuteNonQuery();

                    oCommand.CommandText = sInsert;
                    // Uses a fixed-width, 24-hour format, so the text sorts in time order.
                    AddParameter(oCommand, "@RecDateTime", oMessage.RecDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    AddParameter(oCommand, "@MessageCatCode", oMessage.MessageCatCode);
                    AddParameter(oCommand, "@GroupId", oMessage.GroupId);
                    AddParameter(oCommand, "@UserId", oMessage.UserId);
                    AddParameter(oCommand, "@ChannelId", oMessage.ChannelId);
                    AddParameter(oCommand, "@Subject", oMessage.Subject);
                    AddParameter(oCommand, "@MessageContent", oMessage.MessageContent);
                    AddParameter(oCommand, "@ThirdPartySender", oMessage.ThirdPartySender);
                    AddParameter(oCommand, "@PreferredSMSVendor", oMessage.PreferredSMSVendor);
                    AddParameter(oCommand, "@Status", iStatus);
                    AddParameter(oCommand, "@Remarks", sRemarks);
                    AddParameter(oCommand, "@ProcessedTime", sProcessedTime);
                    AddParameter(oCommand, "@InboundMessage", bInboundMessage);
                    oCommand.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The parameter's database type is left for the provider to infer from the value's CLR
        /// type.
        /// </summary>
        private static void AddParameter(DbCommand oCommand, string sName, object oValue)
        {
            DbParameter oParameter = oCommand.CreateParameter();
            oParameter.ParameterName = sName;
            // ADO.NET marks SQL NULL with DBNull.Value, so a null string, such as an unset
            // ThirdPartySender, becomes a NULL column.
            oParameter.Value = oValue ?? DBNull.Value;
            oCommand.Parameters.Add(oParameter);
        }

        #endregion
    }
}
