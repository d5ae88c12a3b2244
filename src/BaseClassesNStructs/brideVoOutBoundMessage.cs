/*
 * Describes one delivery of a message, to one user on one channel. MessageLogger.InsertMessageLog
 * copies its time, category code, ids, channel, subject, content, sender and SMS vendor into
 * MessageLog columns.
 */
#region Using directives
using System;
using System.Collections.Generic;
#endregion

namespace brideVo.BaseClassesNStructs
{
    /// <summary>
    /// One delivery of a message, as the message log records it.
    /// </summary>
    public class brideVoOutBoundMessage
    {
        /// <summary>
        /// MessageLogger writes this to the log as "yyyy-MM-dd HH:mm:ss.fff" text, so milliseconds
        /// are kept.
        /// </summary>
        public DateTime RecDateTime { get; set; }
        public string GroupId { get; set; }
        public string UserId { get; set; }
        public string DealerCode { get; set; }
        public string Subject { get; set; }
        public int ChannelId { get; set; }
        public string DeliveryAddress { get; set; }
        public string MessageCatCode { get; set; }
        public string MessageContent { get; set; }
        public int PreferredChannelTemplateId { get; set; }
        public int PreferredGatewayId { get; set; }
        public List<string> UserList { get; set; }
        public string ThirdPartySender { get; set; }
        public int PreferredSMSVendor { get; set; }
    }
}
