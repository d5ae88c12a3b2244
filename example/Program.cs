/*
 * Runs one NesperAlert category from the command line. Main creates the category, fills the static
 * settings and subscription lists it shares through BaseMessageCategory, then sends each body
 * argument through ProcessMessage under the same Label and prints the resulting brideVoMessage.
 * The lists are static, so they are filled once, before the loop, and every message sees them.
 */
#region Using directives
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.Messaging;
using brideVo.BaseClassesNStructs;
using brideVo.Messages;
#endregion

namespace brideVo.Example
{
    /// <summary>
    /// Plays the engine's part for the NESPERALERT category: creates it, hands it its settings and
    /// subscribers, and passes it one message for each argument after the Label.
    /// </summary>
    public static class Program
    {
        #region Public Methods

        /// <summary>
        /// Usage: example LABEL BODY [BODY ...]
        /// </summary>
        public static void Main(string[] args)
        {
            NesperAlert oCategory = new NesperAlert();
            oCategory.MessageCatCode = "NESPERALERT";
            // AppSettings gives null for a missing key. The tests show that a set formatter wraps
            // the content: "NESPER: {0}" turns "a" into "NESPER: a".
            oCategory.MessageFormatter = ConfigurationManager.AppSettings["NESPERALERT_MESSAGE_FORMATTER"];

            // The tests expect this SMSVenderId of 3 to come back as PreferredSMSVendor.
            BaseMessageCategory.msgCatInfoList["NESPERALERT"] = new MessageCategoryInfo { SMSVenderId = 3 };
            // MSGCAT_ALL holds every user and NESPERALERT holds the category's own subscribers. u3
            // is only in MSGCAT_ALL, and u1 and u2 carry different channels in the two lists.
            Subscribe("MSGCAT_ALL", "u1", "g1", 1, 2, 4, 5);
            Subscribe("MSGCAT_ALL", "u2", "g1", 1, 2);
            Subscribe("MSGCAT_ALL", "u3", "g2", 2, 4);
            Subscribe("NESPERALERT", "u1", "g1", 1, 2, 4, 5);
            Subscribe("NESPERALERT", "u2", "g1", 2);

            // Skip(1) leaves out the Label. With no arguments the loop never runs, so args[0] is
            // never read.
            foreach (string sBody in args.Skip(1))
            {
                brideVoMessage oMessage = oCategory.ProcessMessage(new Message(sBody) { Label = args[0] });

                Console.WriteLine("Body: " + sBody);
                Console.WriteLine("IsValidMessage: " + oCategory.IsValidMessage);
                // In the tests PreferredChannelIds is null when the subscription check is on, so
                // ?? prints an empty list instead.
                Console.WriteLine("PreferredChannelIds: " + string.Join(",", oMessage.PreferredChannelIds ?? new int[0]));
                foreach (UserInfo oUser in oMessage.SubscribedUsers ?? new UserInfo[0])
                {
                    Console.WriteLine("Subscribed user's ChannelIds: " + string.Join(",", oUser.ChannelIds));
                }
                Console.WriteLine("Subject: " + oMessage.Subject);
                Console.WriteLine("MessageContent: " + oMessage.MessageContent);
                Console.WriteLine("AdditionParams: " + string.Join(",", (oMessage.AdditionParams ?? new ArrayList()).ToArray()));
                Console.WriteLine("PreferredSMSVendor: " + oMessage.PreferredSMSVendor);
                Console.WriteLine();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds a user, as a <see cref="UserInfo"/> of its own, to a subscription list.
        /// </summary>
        private static void Subscribe(string sList, string sUserId, string sGroupId, params int[] aChannelIds)
        {
            BaseMessageCategory.SubscriptionLists.GetOrAdd(sList, s => new ConcurrentDictionary<UserInfoKey, UserInfo>())[new UserInfoKey { UserId = sUserId, GroupId = sGroupId }] = new UserInfo { ChannelIds = aChannelIds.ToList() };
        }

        #endregion
    }
}
