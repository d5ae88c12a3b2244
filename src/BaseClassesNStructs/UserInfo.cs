#region Using directives
using System.Collections.Generic;
#endregion

namespace brideVo.BaseClassesNStructs
{
    /// <summary>
    /// Identifies a user in a subscription list; as a struct it compares by its fields.
    /// </summary>
    public struct UserInfoKey
    {
        public string UserId;
        public string GroupId;
    }

    /// <summary>
    /// A subscriber and the channels it receives on.
    /// </summary>
    public class UserInfo
    {
        public List<int> ChannelIds { get; set; }

        /// <summary>
        /// Returns a shallow copy, whose ChannelIds can be replaced without touching this one.
        /// </summary>
        public UserInfo Clone()
        {
            return (UserInfo)MemberwiseClone();
        }
    }
}
