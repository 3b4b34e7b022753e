/*
 * Shared keys for the messaging service: metadata keys, presence states, role and channel names,
 * receiver names and user types. It also has helpers that parse user ids. A user id is read as
 * three '~'-separated parts: the middle part must be a type from UserTypes, and the last part is
 * an entity id. GetUserType and ToUser both log and reject anything else, and TranslateState turns
 * a state number into a display label.
 */
using System;
using System.Collections.Generic;
using BrideMex.Common;
using ServiceStack.Logging;

namespace BrideMex.Messaging.ServiceModel
{
    public static class Constants
    {
        //Metadata keys
        public const string MetaDisplayName = "displayName";
        public const string MetaEmail = "email";
        public const string MetaCompany = "company";
        public const string MetaDevice = "device";

        public const string MetaState = "state";
        public const string MetaVersion = "version";
        public const string MetaMsp = "msp";

        //State available value
        public const int StateOffline = 0;
        public const int StateAway = 1;
        public const int StateAvailable = 2;
        public const int StateDoNotDisturb = 3;

        //Update client state type:
        public const string UpdateStateTypeSync = "sync";       //No NofityUserOnline will be send
        public const string UpdateStateTypeDefault = "def";     //If there is at least one user is still online, no NotifyUserOffline will be send
        public const string UpdateStateTypeForce = "force";     //Just force to change all subscription's state, use with care.

        //Role key names
        public const string RoleAdmin = "admin";
        public const string RoleServer = "server";          //Broker
        public const string RoleClient = "client";          //User from client
        public const string RoleMember = "member";          //User from member
        public const string RolePrimaryMember = "pmember";  //Primary member. (member who has ticket id)
        public const string RoleClientMember = "cmember";   //Associated member to a particular client

        //Service channel
        public const string ChannelAllKey = "all";
        public const string ChannelCompany = "company";
        public const string ChannelClient = "client";
        public const string ChannelMember = "member";
        public const string ChannelPrimaryMember = "pmember";
        public const string ChannelClientMemer = "cmember";

        public const string CommandReceiverName = "cmd";
        public const string ChatReceiverName = "chat";
        public const string NotifyReceiverName = "notify";

        public const string RoomTicketType = "ticket";

        public const int MsgTypeDefault = 0;
        public const int MsgTypeSys = 1;

        /// <summary>
        /// Accepted middle parts of a user id; GetUserType and ToUser both test membership here.
        /// Only exact, case-sensitive "m", "c" and "wch" pass, since the set uses the default
        /// string comparer.
        /// </summary>
        public static readonly HashSet<string> UserTypes = new HashSet<string>() { UserTypeMember, UserTypeContact, UserTypeWebChat };
        public const string UserTypeWebChat = "wch";
        public const string UserTypeMember = "m";
        public const string UserTypeContact = "c";

        /// <summary>
        /// True only for the exact member type "m"; contact and web-chat types both give false.
        /// </summary>
        public static bool IsMember(string type)
        {
            return type == UserTypeMember;
        }

        static readonly ILog Log = LogManager.GetLogger(typeof(Constants));

        /// <summary>
        /// Returns the middle part of a three-part id. It returns null for a null or empty id, a
        /// part count other than three, or an unknown type. Example: "a~wch~7" returns "wch", while
        /// "a~m" has two parts, logs a warning and returns null. The last part is not checked here.
        /// </summary>
        public static string GetUserType(string userId)
        {
            if (string.IsNullOrEmpty(userId))
                return null;

            var parts = userId.Split('~');
            if (parts.Length != 3)
            {
                Log.WarnFormat("[Messaging] Weird UserId: {0}", 
                    userId);
                return null;
            }

            var userType = parts[1];
            if (userType != null && UserTypes.Contains(userType))
                return userType;

            Log.WarnFormat("[Messaging] Weird UserId: {0}", 
                userId);
            return null;
        }

        /// <summary>
        /// Builds a User from connection info, copying Name, State and UserId and setting IsMember
        /// from the id's type. It returns null for null info or an empty id. It also returns null,
        /// after logging a warning, when the id fails the same shape and type checks as
        /// GetUserType.
        /// </summary>
        public static Types.User ToUser(this Types.UserConnectionInfo info)
        {
            if (info == null || string.IsNullOrEmpty(info.UserId))
                return null;
            
            var parts = info.UserId.Split('~');
            if (parts.Length != 3)
            {
                Log.WarnFormat("[Messaging] Weird UserId: {0}",
                    info.UserId);
                return null;
            }
            
            var userType = parts[1];
            if (userType == null || !UserTypes.Contains(userType))
            {
                Log.WarnFormat("[Messaging] Weird UserId: {0}",
                    info.UserId);
                return null;
            }
            
            var user = new Types.User
            {
                Name = info.Name,
                State = info.State,
                UserId = info.UserId,
                IsMember = IsMember(userType),
                EntityId = parts[2].ToInt32Nullable().GetValueOrDefault(-1)
            };

            // EntityId comes from the third part, with -1 when ToInt32Nullable yields no value, so
            // only positive ids pass. "a~c~42" gives a contact user with EntityId 42, while
            // "a~m~0" or "a~m~x" is logged and returns null.
            if (user.EntityId > 0)
                return user;
            
            Log.WarnFormat("[Messaging] Weird UserId: {0}",
                info.UserId);
            return null;
        }

        /// <summary>
        /// Maps the four state constants to labels, e.g. 2 gives "Available"; any other number,
        /// negatives included, gives "Unknown". UserConnectionInfo.StateName and
        /// UserDeviceInfo.StateName both call this.
        /// </summary>
        public static string TranslateState(this int state)
        {
            switch (state)
            {
                case StateOffline:
                    return "Offline";
                case StateAway:
                    return "Away";
                case StateAvailable:
                    return "Available";
                case StateDoNotDisturb:
                    return "Do Not Disturb";
                default:
                    return "Unknown";
            }
        }
    }
}
