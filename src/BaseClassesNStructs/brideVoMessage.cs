/*
 * Carries one processed message from a category towards delivery: its category, subject, content,
 * parameters, recipients and channels.
 */
#region Using directives
using System;
using System.Collections;
#endregion

namespace brideVo.BaseClassesNStructs
{
    /// <summary>
    /// A message as a category hands it on for delivery.
    /// </summary>
    public class brideVoMessage
    {
        public DateTime RecDataTime { get; set; }
        public string MessageCatCode { get; set; }
        public string Subject { get; set; }
        public string MessageContent { get; set; }
        public string ThirdPartySender { get; set; }
        /// <summary>
        /// The tests expect 1,2,5 for mode 6 with the subscription check off, and null when the
        /// check is on.
        /// </summary>
        public int[] PreferredChannelIds { get; set; }
        public UserInfo[] SubscribedUsers { get; set; }
        public string[] MessageCategories { get; set; }
        public string[] PreferredUserCategories { get; set; }
        public ArrayList AdditionParams { get; set; }
        public int PreferredSMSVendor { get; set; }
    }
}
