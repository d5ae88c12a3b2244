/*
 * Tests NesperAlert through its ProcessMessage entry point, as the engine calls it. The
 * constructor resets the static GenericConfigManager settings, msgCatInfoList and
 * SubscriptionLists, and points both logs at fresh temporary files. Each test then sends
 * pipe-separated bodies and checks the returned brideVoMessage, IsValidMessage, the SQLite
 * MessageLog rows or the error log text. xUnit builds a new instance for every test, so the
 * constructor and Dispose run around each one.
 */
#region Using directives
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Messaging;
using brideVo.BaseClassesNStructs;
using brideVo.Common;
using brideVo.Messages;
using Xunit;
#endregion

namespace brideVo.Tests
{
    /// <summary>
    /// NesperAlert's message handling, run as the engine runs it: one category object, real MSMQ messages,
    /// the message log on a temporary SQLite file and the error log on a temporary file. One class,
    /// so that no two tests share the static settings at once.
    /// </summary>
    public class NesperAlertTests : IDisposable
    {
        #region Private Variable Declaration

        /// <summary>
        /// GetTempFileName creates an empty file. SQLite opens that file as a new database, and the
        /// error log appends to its own file.
        /// </summary>
        private readonly string sDatabaseFile = Path.GetTempFileName();
        private readonly string sErrorLogFile = Path.GetTempFileName();
        private readonly NesperAlert oCategory = new NesperAlert { MessageCatCode = "NESPERALERT" };

        #endregion

        #region Set up

        public NesperAlertTests()
        {
            // These are static fields, so each test sets every one of them again instead of
            // relying on App.config. A test may then change one of them, as the subscription test
            // does.
            GenericConfigManager.BRIDEVO_NESPER_ALERTS_CHECK_SUBSCRIPTION = false;
            GenericConfigManager.DB_MESSAGE_LOGGING_ENABLED = true;
            // The Mono.Data.Sqlite provider must be registered for DbProviderFactories.GetFactory
            // to find it.
            GenericConfigManager.MESSAGE_LOG_CONNECTION = new ConnectionStringSettings("MessageLog", "Data Source=" + sDatabaseFile, "Mono.Data.Sqlite");
            GenericConfigManager.ERROR_LOG_FILE = sErrorLogFile;

            // Clear drops whatever an earlier test left behind. u1 is in both lists with different
            // channels, u3 is only in MSGCAT_ALL, and u9 is in neither.
            BaseMessageCategory.msgCatInfoList.Clear();
            BaseMessageCategory.msgCatInfoList["NESPERALERT"] = new MessageCategoryInfo { SMSVenderId = 3 };
            BaseMessageCategory.SubscriptionLists.Clear();
            Subscribe("MSGCAT_ALL", "u1", 2, 4);
            Subscribe("MSGCAT_ALL", "u3", 2, 4);
            Subscribe("NESPERALERT", "u1", 1, 2, 4, 5);
        }

        public void Dispose()
        {
            File.Delete(sDatabaseFile);
            File.Delete(sErrorLogFile);
        }

        #endregion

        #region Message handling

        [Fact]
        public void AlertWithoutSubscriptionCheckGoesToRequestedChannelsOfAnyUser()
        {
            // The fields are mode, user,group pairs joined by $, subject, content and parameter.
            // The assertions expect à in the content to become |, and the parameter " abc " to
            // come back as "@6@ABC".
            brideVoMessage oMessage = Process("6|u1,g1$u3,g1|NesperAlert|Price àup| abc ");

            Assert.True(oCategory.IsValidMessage);
            Assert.Equal(new[] { 1, 2, 5 }, oMessage.PreferredChannelIds);
            Assert.Equal(2, oMessage.SubscribedUsers.Length);
            Assert.Equal("NESPERALERT", oMessage.MessageCatCode);
            Assert.Equal("NesperAlert", oMessage.Subject);
            Assert.Equal("Price |up", oMessage.MessageContent);
            Assert.Equal(new object[] { "@6@ABC" }, oMessage.AdditionParams.ToArray());
            Assert.Equal(3, oMessage.PreferredSMSVendor);
        }

        [Fact]
        public void AlertWithSubscriptionCheckCutsEachSubscribersChannels()
        {
            // With the check on, PreferredChannelIds is expected to be null. u1's own channels
            // 1,2,4,5 are cut to 2,5 for mode 2.
            GenericConfigManager.BRIDEVO_NESPER_ALERTS_CHECK_SUBSCRIPTION = true;

            brideVoMessage oMessage = Process("2|u1,g1|NesperAlert|a|p");

            Assert.True(oCategory.IsValidMessage);
            Assert.Null(oMessage.PreferredChannelIds);
            Assert.Equal(new[] { 2, 5 }, oMessage.SubscribedUsers.Single().ChannelIds);

            // This second message on the same object is judged by its own mode: mode 4 yields
            // channels 1 and 5 for u1.
            Assert.Equal(new[] { 1, 5 }, Process("4|u1,g1|NesperAlert|b|p").SubscribedUsers.Single().ChannelIds);
        }

        [Fact]
        public void InvalidAlertLogsEveryReasonInOneRow()
        {
            // Every field here is bad: mode 1, a user without a group, an unknown user u9, the
            // wrong subject, blank content and an empty parameter.
            Process("1|u1$u9,g9|Other| |");

            Assert.False(oCategory.IsValidMessage);
            using (DbConnection oConnection = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
            {
                oConnection.ConnectionString = GenericConfigManager.MESSAGE_LOG_CONNECTION.ConnectionString;
                oConnection.Open();
                DbCommand oCommand = oConnection.CreateCommand();
                oCommand.CommandText = "SELECT Status, Remarks FROM MessageLog";
                using (DbDataReader oReader = oCommand.ExecuteReader())
                {
                    Assert.True(oReader.Read());
                    // SQLite returns INTEGER columns as long, so the enum is cast to long.
                    Assert.Equal((long)enumMessageStatus.INVALID_MESSAGE, oReader.GetInt64(0));
                    Assert.Equal("1 is invalid alert mode, u1 is invalid User detials format, u9:g9 are invalid User Ids or User details not found, "
                        + "Subject should equal to NesperAlert, Message not be provided, Parameter not be provided", oReader.GetString(1));
                    // All the reasons go into a single row, not one row per user or per reason.
                    Assert.False(oReader.Read());
                }
            }
        }

        [Theory]
        [InlineData("6|u1,g1|x", "NESPERALERT")]
        [InlineData("six|u1,g1|NesperAlert|a|p", "NESPERALERT")]
        [InlineData("6|u1,g1|NesperAlert|a|p", "UNKNOWN")]
        public void MalformedMessageIsWrittenToTheErrorLog(string sBody, string sCategoryCode)
        {
            // Processing a valid message first makes IsValidMessage true, so the later false shows
            // that the failing call reset it.
            Process("6|u1,g1|NesperAlert|a|p");
            Assert.True(oCategory.IsValidMessage);
            oCategory.MessageCatCode = sCategoryCode;

            brideVoMessage oMessage = Process(sBody);

            Assert.False(oCategory.IsValidMessage);
            // The code stays NESPERALERT even when the category code was changed to UNKNOWN.
            Assert.Equal("NESPERALERT", oMessage.MessageCatCode);
            Assert.Contains("| NesperAlert.cs | NesperAlert | ProcessMessage | System.", File.ReadAllText(sErrorLogFile));
        }

        [Fact]
        public void FormatterIsAppliedBeforeTheLengthRules()
        {
            oCategory.MessageFormatter = "NESPER: {0}";

            Assert.Equal("NESPER: a", Process("8|u1,g1|NesperAlert|a|p").MessageContent);
            Assert.True(oCategory.IsValidMessage);

            // 8 characters of "NESPER: " plus 395 make 403, which mode 8 refuses; 395 characters
            // alone would not be refused.
            Process("8|u1,g1|NesperAlert|" + new string('a', 395) + "|p");
            Assert.False(oCategory.IsValidMessage);
        }

        #endregion

        #region Rules

        [Fact]
        public void ModeBitsOutsideTwoToSixtyTwoAreRefusedAndScreenModesGiveOnline()
        {
            // The test expects modes 1 and 63 to be refused, and modes 8, 16 and 32 each to give
            // channels 4 and 5.
            Process("1|u1,g1|NesperAlert|a|p");
            Assert.False(oCategory.IsValidMessage);
            Process("63|u1,g1|NesperAlert|a|p");
            Assert.False(oCategory.IsValidMessage);

            foreach (int iMode in new[] { 8, 16, 32 })
            {
                Assert.Equal(new[] { 4, 5 }, Process(iMode + "|u1,g1|NesperAlert|a|p").PreferredChannelIds);
                Assert.True(oCategory.IsValidMessage);
            }
        }

        [Fact]
        public void LongContentIsFlaggedAndCutOnlyOverTheGeneralLimit()
        {
            brideVoMessage oMessage = Process("8|u1,g1|NesperAlert|" + new string('a', 401) + "|p");
            Assert.False(oCategory.IsValidMessage);
            Assert.Equal(401, oMessage.MessageContent.Length);

            Process("4|u1,g1|NesperAlert|" + new string('a', 401) + "|p");
            Assert.True(oCategory.IsValidMessage);

            // Mode 4 accepts 401 characters but not 7501, and the content is cut to 7500
            // characters.
            oMessage = Process("4|u1,g1|NesperAlert|" + new string('a', 7501) + "|p");
            Assert.False(oCategory.IsValidMessage);
            Assert.Equal(7500, oMessage.MessageContent.Length);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Every body gets the Label NESPERALERT, regardless of the category code under test.
        /// </summary>
        private brideVoMessage Process(string sBody)
        {
            return oCategory.ProcessMessage(new Message(sBody) { Label = "NESPERALERT" });
        }

        private static void Subscribe(string sList, string sUserId, params int[] aChannelIds)
        {
            // Every subscriber is put in group g1, so the bodies' "u1,g1" pairs match the keys.
            BaseMessageCategory.SubscriptionLists.GetOrAdd(sList, s => new ConcurrentDictionary<UserInfoKey, UserInfo>())[new UserInfoKey { UserId = sUserId, GroupId = "g1" }] = new UserInfo { ChannelIds = aChannelIds.ToList() };
        }

        #endregion
    }
}
