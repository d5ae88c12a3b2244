/*
 * Turns a '|'-delimited queue message body into a brideVoMessage for the NesperAlert category.
 * ProcessMessage stores the raw message, and ParseMessage splits the body into positional fields
 * and validates them one by one, collecting every problem in one error text. Along the way it maps
 * the alert-mode bit mask to channel ids, matches requested users against a subscription list, and
 * checks the subject, message and parameters. If any check fails, handleValidationMessage may log
 * the message as invalid and bValidMessage is cleared. The object built is kept in the
 * oeBuzzMessage field, which handleValidationMessage also reads, so that call must follow the
 * parse.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Text;
using System.Messaging;
using brideVo.BaseClassesNStructs;
using brideVo.Common;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
#endregion

namespace brideVo.Messages
{
    /// <summary>
    /// NesperAlert is the message formatter class for processing the message which comes through
    /// message category NesperAlert.
    /// </summary>
    public class NesperAlert : BaseMessageCategory
    {
        #region Private Variable Declaration

        /// <summary>
        /// Bit flags in the alert-mode field; they add up to 0x3E (62), the upper bound checked in
        /// ParseMessage.
        /// </summary>
        private const int ModeMessageBox = 0X8;
        private const int ModeMessageBar = 0X10;
        private const int ModeBalloon = 0X20;
        private const int ModeSMS = 0X4;
        private const int ModeEmail = 0X2;

        /// <summary>
        /// Indexes of the fields in the '|'-split body.
        /// </summary>
        private const int posAlertMode = 0;
        private const int posUserDetails = 1;
        private const int posSubject = 2;
        private const int posMessage = 3;
        private const int posParameters = 4;
        private const int posReserved = 5;

        private const int iSubjectLength = 40;
        private const int iMessageLength = 7500;
        private const int iMessageOnlineChannelLength = 400;

        private const string NesperSubject = "NesperAlert";

        /// <summary>
        /// Rebuilt on every ParseMessage call; handleValidationMessage reads its Subject, so it
        /// must hold the message being validated.
        /// </summary>
        brideVoMessage oeBuzzMessage;
        /// <summary>
        /// Rebuilt only when the user field is non-empty; holds the raw "user,group" entries that
        /// were found, repeats included.
        /// </summary>
        List<string> lstUserList;
        #endregion

        #region Public properties
        
        /// <summary>
        /// Gets or sets the message formatter.
        /// </summary>
        /// <value>The message formatter.</value>
        public override string MessageFormatter
        {
            get
            {
                return messageFormatter;
            }
            set
            {
                messageFormatter = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Overrides base class's <see cref="brideVo.BaseClassesNStructs.BaseMessageCategory.ProcessMessage(System.Messaging.Message)">ProcessMessage</see> method.
        /// Invokes <see cref="ParseMessage(Message)"/> method.
        /// </summary>
        /// <param name="oMessage">MSMQ Message</param>
        /// <returns>Returns the populated <see cref="brideVo.BaseClassesNStructs.brideVoMessage">brideVoMessage</see></returns>
        public override brideVoMessage ProcessMessage(Message oMessage)
        {
            // The raw message is kept in the base-class field before parsing, so it is set even if
            // parsing fails.
            rawMessage = oMessage;

            enrichedMessage = ParseMessage(oMessage);

            return enrichedMessage;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Parses<see cref="System.Messaging.Message">Message</see> to generate <see cref="brideVo.BaseClassesNStructs.brideVoMessage">brideVoMessage</see>
        /// using properties and applying message specfic rules.
        /// </summary>
        /// <param name="oMessage">MSMQ Message</param>
        /// <returns>Returns the populated <see cref="brideVo.BaseClassesNStructs.brideVoMessage">brideVoMessage</see></returns>
        private brideVoMessage ParseMessage(Message oMessage)
        {
            oeBuzzMessage = new brideVoMessage();
            StringBuilder sbErrorMsg = new StringBuilder();
            StringBuilder sbTempErrorMsg = new StringBuilder();

            string[] sMessage = null;
            try
            {
                // Fields are positional, separated by '|': mode, user details, subject, message,
                // parameters. A body with fewer than five fields throws IndexOutOfRangeException,
                // which the catch below logs and marks invalid, so the returned message keeps
                // whatever was filled in so far.
                sMessage = oMessage.Body.ToString().Split('|');

                // Stays 0 when the mode is empty, and 0 then appears in the additional parameter
                // string.
                int iAlertModeMask = 0;

                oeBuzzMessage.RecDataTime = DateTime.Now;
                oeBuzzMessage.MessageCatCode = oMessage.Label;

                #region Initialize Subject and Message
                oeBuzzMessage.Subject = string.Empty;
                oeBuzzMessage.MessageContent = string.Empty;

                // Null unless a valid mode is given and subscriptions are not checked.
                oeBuzzMessage.PreferredChannelIds = null;
                #endregion

                #region Mode
                sbTempErrorMsg.Clear();

                List<int> lstChannelId = new List<int>();
                string sParam = sMessage[posAlertMode].Trim();

                if (sParam.Length == 0)
                {
                    sbErrorMsg.Append("Alert Mode not provided, ");
                }
                else
                {
                    // A non-numeric mode throws FormatException, which the outer catch turns into
                    // an invalid message.
                    iAlertModeMask = Convert.ToInt32(sParam);

                    // Accepts any value from 2 to 62, including ones with bits outside the five
                    // flags, such as 3.
                    if (iAlertModeMask < 2 || iAlertModeMask > 62)
                    {
                        sbErrorMsg.Append(iAlertModeMask + " is invalid alert mode, ");
                    }
                    else
                    {
                        // Example: mask 10 (0x8 | 0x2) adds 2 for email and ONLINE for the message
                        // box, then BANKAPI, giving [2, ONLINE, BANKAPI]; SMS maps to 1.
                        if ((iAlertModeMask & ModeSMS) == ModeSMS) lstChannelId.Add(1);
                        if ((iAlertModeMask & ModeEmail) == ModeEmail) lstChannelId.Add(2);
                        if ((iAlertModeMask & ModeMessageBox) == ModeMessageBox || (iAlertModeMask & ModeMessageBar) == ModeMessageBar || (iAlertModeMask & ModeBalloon) == ModeBalloon)
                            lstChannelId.Add((int)enumBrideVoChannels.ONLINE);

                        // Added on 22-Apr-2021 - for Bank API.
                        if (!lstChannelId.Contains((int)enumBrideVoChannels.BANKAPI))
                            lstChannelId.Add((int)enumBrideVoChannels.BANKAPI);
                    }

                    // When subscriptions are checked, the requested channels are applied per user
                    // further down, instead of as a message-wide preference.
                    if (GenericConfigManager.BRIDEVO_NESPER_ALERTS_CHECK_SUBSCRIPTION)
                    {
                        oeBuzzMessage.PreferredChannelIds = null;
                    }
                    else
                    {
                        // After an out-of-range mode this is an empty array, not null.
                        oeBuzzMessage.PreferredChannelIds = lstChannelId.ToArray();
                    }
                }
                #endregion

                #region Get User Details

                // Holds one entry per user key, so a user listed twice is added once.
                ConcurrentDictionary<UserInfoKey, UserInfo> ConsolidatedSubscriptionList = new ConcurrentDictionary<UserInfoKey, UserInfo>();

                #region Parse user Ids

                sbTempErrorMsg.Clear();
                if (sMessage[posUserDetails].Trim().Length > 0)
                {
                    // Users are separated by '$' and each one is "userId,groupId", e.g.
                    // "u1,g1$u2,g2".
                    List<string> lstRequestedUsers = sMessage[posUserDetails].Trim().Split('$').ToList();
                    lstUserList = new List<string>();

                    //If GenericConfigManager.BRIDEVO_NESPER_ALERTS_CHECK_SUBSCRIPTION is true then get subscribed List
                    ConcurrentDictionary<UserInfoKey, UserInfo> SubscriptionList;

                    // GetSubscriptionList gives the subscribed users; otherwise the category-wide
                    // "MSGCAT_ALL" list is used, and TryGetValue below is the only membership
                    // check.
                    if (GenericConfigManager.BRIDEVO_NESPER_ALERTS_CHECK_SUBSCRIPTION)
                        SubscriptionList = GetSubscriptionList();
                    else
                        SubscriptionList = SubscriptionLists["MSGCAT_ALL"];

                    foreach (string sUser in lstRequestedUsers)
                    {
                        //Parse User Details
                        var UserDetailsParams = sUser.Trim().Split(',');

                        // An entry without exactly one comma, such as "u1" or "u1,g1,x", is
                        // reported and skipped.
                        if (UserDetailsParams.Length != 2)
                        {
                            //Append error message.
                            sbErrorMsg.Append(sUser + " is invalid User detials format, ");
                        }
                        else
                        {
                            UserInfoKey customer = new UserInfoKey();
                            
                            //Strip Beginning and Trailing Spaces.
                            customer.UserId = UserDetailsParams[0].Trim();
                            customer.GroupId = UserDetailsParams[1].Trim();

                            UserInfo userInfo;
                            if (SubscriptionList.TryGetValue(customer, out userInfo))
                            {
                                if (!ConsolidatedSubscriptionList.ContainsKey(customer))
                                {
                                    #region Delete non-requested channel ids
                                    if (GenericConfigManager.BRIDEVO_NESPER_ALERTS_CHECK_SUBSCRIPTION)
                                    {
                                        // Where is lazy; it runs against lstChannelId when ToList
                                        // is called two lines below.
                                        var query = userInfo.ChannelIds.Where(element => lstChannelId.Contains(element));
                                        // This sets the ChannelIds of a copy, so the UserInfo
                                        // object in the subscription list keeps its own.
                                        // A user with no requested channel is still kept, with an
                                        // empty list.
                                        userInfo = userInfo.Clone();
                                        userInfo.ChannelIds = query.ToList();
                                    }
                                    #endregion

                                    //Channel list retrieved from Message content is replaced while consolidation
                                    ConsolidatedSubscriptionList.TryAdd(customer, userInfo);
                                }

                                // Reached for repeated users as well, so lstUserList can hold one
                                // entry more than once.
                                lstUserList.Add(sUser);
                            }
                            else
                            {
                                // Missing users are collected as "user:group," so they can be
                                // reported together.
                                sbTempErrorMsg.Append(customer.UserId).Append(":").Append(customer.GroupId).Append(",");
                            }

                        }

                    }
                    if (sbTempErrorMsg.Length > 0)
                    {
                        // Drops the trailing comma, e.g. "u1:g1,u2:g2," becomes "u1:g1,u2:g2".
                        sbTempErrorMsg.Remove(sbTempErrorMsg.Length - 1, 1);
                        sbErrorMsg.Append(sbTempErrorMsg).Append(" are invalid User Ids or User details not found, ");
                    }
                }

                // Empty when the user field is blank or no requested user is found.
                oeBuzzMessage.SubscribedUsers = ConsolidatedSubscriptionList.Values.ToArray();

                #endregion

                #endregion

                #region Subject
                // 'à' in the subject becomes '|', since a real '|' would have split the field; the
                // comparison that follows ignores case.
                oeBuzzMessage.Subject = sMessage[posSubject].Trim().Replace('à', '|');
                if (oeBuzzMessage.Subject.ToUpper() != NesperSubject.ToUpper())
                {
                    sbErrorMsg.Append("Subject should equal to ").Append(NesperSubject).Append(", ");
                }
                #endregion

                #region Message
                // 'à' is restored to '|' before FormatMessage runs, and the result is trimmed
                // before the length checks.
                oeBuzzMessage.MessageContent = FormatMessage(sMessage[posMessage].Replace('à', '|')).Trim();

                if (oeBuzzMessage.MessageContent.Length == 0)
                {
                    sbErrorMsg.Append("Message not be provided, ");
                }
                #endregion

                #region Get AdditionalParams
                // Only possible when subscriptions are not checked, because otherwise
                // PreferredChannelIds is null; e.g. 500 characters with ONLINE requested is an
                // error and is not cut.
                if (oeBuzzMessage.PreferredChannelIds != null && oeBuzzMessage.PreferredChannelIds.Contains((int)enumBrideVoChannels.ONLINE) && oeBuzzMessage.MessageContent.Length > iMessageOnlineChannelLength)
                {
                    sbErrorMsg.Append("Message after applying message formatter is greater than ").Append(iMessageOnlineChannelLength).Append(" characters for Online Channel, ");
                }
                else if (oeBuzzMessage.MessageContent.Length > iMessageLength)
                {
                    // Without ONLINE, e.g. 8000 characters are cut to 7500 and still reported, so
                    // the message stays invalid.
                    oeBuzzMessage.MessageContent = oeBuzzMessage.MessageContent.Substring(0, iMessageLength);

                    sbErrorMsg.Append("Message after applying message formatter is greater than ").Append(iMessageLength).Append(" characters, ");
                }
                #endregion

                #region Get Parameters

                if (sMessage[posParameters].Trim().ToUpper().Length == 0)
                {
                    sbErrorMsg.Append("Parameter not be provided, ");
                }

                //Build additional parameters
                ArrayList alParams = new ArrayList();
                // Example: mask 10 with parameters "abc" gives "@10@ABC".
                alParams.Add("@" + iAlertModeMask + "@" + sMessage[posParameters].Trim().ToUpper());

                #endregion

                #region Set the Reserved field with supplementary information.

                // Every error appended above ends in ", ", which handleValidationMessage relies on
                // when it trims the text.
                if (sbErrorMsg.Length == 0)
                {
                    bValidMessage = true;
                }
                else
                {
                    handleValidationMessage(oeBuzzMessage, sbErrorMsg);

                    bValidMessage = false;
                }
                #endregion

                #region Reset unused field values
                oeBuzzMessage.MessageCategories = null;
                oeBuzzMessage.PreferredUserCategories = null;
                oeBuzzMessage.AdditionParams = alParams;
                // Runs only if every step above succeeded, since any exception skips to the catch.
                oeBuzzMessage.PreferredSMSVendor = msgCatInfoList[messageCatCode].SMSVenderId;
                #endregion
            }
            catch (Exception e)
            {
                // The partly filled oeBuzzMessage is still returned, with fields set up to the
                // point of failure.
                bValidMessage = false;
                LogWriter.WriteErrorLog("NesperAlert.cs", NesperSubject, "ProcessMessage", e.ToString());
            }

            return oeBuzzMessage;
        }

        /// <summary>
        /// Writes the parsed message to the message log with INVALID_MESSAGE status and the
        /// collected error text, but only when database logging is on.
        /// </summary>
        private void handleValidationMessage(brideVoMessage oMessage, StringBuilder sbErrorMsg)
        {
            try
            {
                #region Insert Message Into Error Log

                if (GenericConfigManager.DB_MESSAGE_LOGGING_ENABLED)
                {

                    // Strips the final ", " from the error text; when logging is off the text is
                    // left unchanged.
                    sbErrorMsg.Remove(sbErrorMsg.Length - 2, 2);                   

                    // No user, address or channel is set (ChannelId 0, template and gateway -1),
                    // so the entry stands for the whole message.
                    MessageLogger.InsertMessageLog(new brideVoOutBoundMessage
                    {
                        RecDateTime = oMessage.RecDataTime,
                        GroupId = string.Empty,
                        UserId = string.Empty,
                        DealerCode = null,
                        Subject = oeBuzzMessage.Subject,
                        ChannelId = 0,
                        DeliveryAddress = null,
                        MessageCatCode = MessageCatCode,
                        MessageContent = oMessage.MessageContent,
                        PreferredChannelTemplateId = -1,
                        PreferredGatewayId = -1,
                        UserList = null,
                        ThirdPartySender = oMessage.ThirdPartySender, //Assign original sender alrways
                        PreferredSMSVendor = oMessage.PreferredSMSVendor
                    }, (int)enumMessageStatus.INVALID_MESSAGE, sbErrorMsg.ToString(), DateTime.Now.ToString(), true);
                }

                #endregion
            }
            catch (Exception e)
            {
                // Logging failures are caught here, so ParseMessage still clears bValidMessage and
                // returns.
                LogWriter.WriteErrorLog("NesperAlert.cs", NesperSubject, "handleValidationMessage", e.ToString());
            }
        }


        #endregion

    }
}
