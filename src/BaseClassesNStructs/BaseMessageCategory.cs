#region Using directives
using System.Collections.Concurrent;
using System.Messaging;
#endregion

namespace brideVo.BaseClassesNStructs
{
    /// <summary>
    /// Base of every message category. The engine creates one object a category, sets its code and
    /// formatter, and hands it each message whose Label matches that code.
    /// </summary>
    public abstract class BaseMessageCategory
    {
        #region Protected Variable Declaration

        protected Message rawMessage;
        protected brideVoMessage enrichedMessage;
        protected string messageFormatter;
        protected string messageCatCode;
        protected bool bValidMessage;

        #endregion

        #region Public properties

        /// <summary>
        /// Category code -> category settings, filled by the engine.
        /// </summary>
        public static ConcurrentDictionary<string, MessageCategoryInfo> msgCatInfoList = new ConcurrentDictionary<string, MessageCategoryInfo>();

        /// <summary>
        /// List name -> subscribers, filled by the engine. "MSGCAT_ALL" holds every user, a
        /// category code holds the subscribers of that category.
        /// </summary>
        public static ConcurrentDictionary<string, ConcurrentDictionary<UserInfoKey, UserInfo>> SubscriptionLists = new ConcurrentDictionary<string, ConcurrentDictionary<UserInfoKey, UserInfo>>();

        /// <summary>
        /// Gets or sets the message formatter, a template such as "Dear customer, {0}".
        /// </summary>
        public abstract string MessageFormatter { get; set; }

        /// <summary>
        /// Gets or sets the code of this category.
        /// </summary>
        public string MessageCatCode
        {
            get
            {
                return messageCatCode;
            }
            set
            {
                messageCatCode = value;
            }
        }

        /// <summary>
        /// Gets whether the last processed message passed its checks.
        /// </summary>
        public bool IsValidMessage
        {
            get
            {
                return bValidMessage;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Turns an MSMQ message into a <see cref="brideVoMessage"/> for delivery.
        /// </summary>
        /// <param name="oMessage">MSMQ Message</param>
        public abstract brideVoMessage ProcessMessage(Message oMessage);

        #endregion

        #region Protected Methods

        /// <summary>
        /// Applies the message formatter to the text; without a formatter the text stays as it is.
        /// </summary>
        protected string FormatMessage(string sText)
        {
            if (string.IsNullOrEmpty(messageFormatter))
            {
                return sText;
            }

            return string.Format(messageFormatter, sText);
        }

        /// <summary>
        /// Gets the subscribers of this category.
        /// </summary>
        protected ConcurrentDictionary<UserInfoKey, UserInfo> GetSubscriptionList()
        {
            return SubscriptionLists[messageCatCode];
        }

        #endregion
    }
}
