/*
 * Builds tilde-separated subscription channel names from an msp value, and version strings from an
 * assembly. Each public Get method of ChannelHelper passes msp through TrimToLowerInvariant and
 * returns null when the result is null or empty. Otherwise it hands the processed value to a
 * private To method that formats the name. GetClientChannels and GetMemberChannels bundle several
 * of these names into one array for a client or member subscriber. RequestAssist is independent of
 * ChannelHelper and shares no state with it.
 */
using System.Reflection;
using BrideMex.Common;

namespace BrideMex.Messaging.ServiceModel
{
    # region Channel&Version type

    /// <summary>
    /// Here is channels and who concern with.
    /// ~all <==> All edesk subscribers can see message in this channel.
    /// ~client <==> All client subscriber can see message in this channel.
    /// ~company <==> Client company subscribers can see message in this channel.
    /// ~member <==> All member subscribers can see message in this channel.
    /// ~pmember <==> Company mamber subscribers can see message in this channel.
    /// ~cmember <==> Client Member subscribers can see message in this channel.
    /// 
    /// Broker edesk - All Clients - Client Members - Member - Primary Member
    ///               \             /                        |
    ///                client Company 
    /// </summary>
    public static class ChannelHelper
    {
        /// <summary>
        /// Returns the channels a client subscriber belongs to. For msp "abc" and companyId 5 the
        /// result is ["abc~all", "abc~client", "abc~company~5"]. Any negative companyId drops the
        /// company channel, while 0 is kept and yields "abc~company~0".
        /// </summary>
        public static string[] GetClientChannels(string msp, int companyId)
        {
            msp = msp.TrimToLowerInvariant();
            if (string.IsNullOrEmpty(msp))
            {
                return null;
            }
            if (companyId < 0)
            {
                return new[]
                {
                    ToChannelAll(msp),
                    ToChannelClient(msp)
                };
            }
            return new[]
            {
                ToChannelAll(msp),
                ToChannelClient(msp),
                ToChannelCompany(msp, companyId)
            };
        }

        /// <summary>
        /// Returns the channels for a member subscriber. Both kinds share "~all" and "~member", and
        /// the third entry depends on the flag: for msp "abc", a primary member gets "abc~pmember"
        /// and any other member gets "abc~cmember".
        /// </summary>
        public static string[] GetMemberChannels(string msp, bool primaryMember)
        {
            msp = msp.TrimToLowerInvariant();
            if (string.IsNullOrEmpty(msp))
            {
                return null;
            }
            if (!primaryMember)
            {
                return new[]
                {
                    ToChannelAll(msp),
                    ToChannelMember(msp),
                    ToChannelClientMember(msp)
                };
            }
            return new[]
            {
                ToChannelAll(msp),
                ToChannelMember(msp),
                ToChannelPrimaryMember(msp)
            };
        }

        /// <summary>
        /// The single-channel getters below follow one pattern: run msp through
        /// TrimToLowerInvariant, return null for a null or empty result, and otherwise format one
        /// channel name, such as "abc~all" here.
        /// </summary>
        public static string GetChannelAll(string msp)
        {
            msp = msp.TrimToLowerInvariant();
            if (!string.IsNullOrEmpty(msp))
            {
                return ToChannelAll(msp);
            }
            return null;
        }

        public static string GetChannelClient(string msp)
        {
            msp = msp.TrimToLowerInvariant();
            if (!string.IsNullOrEmpty(msp))
            {
                return ToChannelClient(msp);
            }
            return null;
        }

        /// <summary>
        /// Takes a long companyId, whereas GetClientChannels takes an int. No sign check happens
        /// here, so -1 gives "abc~company~-1".
        /// </summary>
        public static string GetChannelCompany(string msp, long companyId)
        {
            msp = msp.TrimToLowerInvariant();
            if (!string.IsNullOrEmpty(msp))
            {
                return ToChannelCompany(msp, companyId);
            }
            return null;
        }

        public static string GetChannelMember(string msp)
        {
            msp = msp.TrimToLowerInvariant();
            if (!string.IsNullOrEmpty(msp))
            {
                return ToChannelMember(msp);
            }
            return null;
        }

        public static string GetChannelPrimaryMember(string msp)
        {
            msp = msp.TrimToLowerInvariant();
            if (!string.IsNullOrEmpty(msp))
            {
                return ToChannelPrimaryMember(msp);
            }
            return null;
        }

        public static string GetChannelClientMember(string msp)
        {
            msp = msp.TrimToLowerInvariant();
            if (!string.IsNullOrEmpty(msp))
            {
                return ToChannelClientMember(msp);
            }
            return null;
        }

        /// <summary>
        /// The To helpers do no validation and take msp as already processed by the caller. Each
        /// name is msp, a tilde, then a fixed suffix; only ToChannelCompany appends the company id
        /// after a second tilde.
        /// </summary>
        private static string ToChannelAll(string msp)
        {
            return string.Format("{0}~{1}", msp, "all");
        }

        private static string ToChannelClient(string msp)
        {
            return string.Format("{0}~{1}", msp, "client");
        }

        private static string ToChannelCompany(string msp, long companyId)
        {
            return string.Format("{0}~{1}~{2}", msp, "company", companyId);
        }

        private static string ToChannelMember(string msp)
        {
            return string.Format("{0}~{1}", msp, "member");
        }

        private static string ToChannelPrimaryMember(string msp)
        {
            return string.Format("{0}~{1}", msp, "pmember");
        }

        private static string ToChannelClientMember(string msp)
        {
            return string.Format("{0}~{1}", msp, "cmember");
        }
    }

    public static class RequestAssist
    {
        /// <summary>
        /// Header name only; nothing in this class reads or writes a header with it.
        /// </summary>
        public const string DdVersionHeader = "DdVersion";

        public static string GetClientVersion(Assembly assembly)
        {
            return "DdClient/" + assembly.GetName().Version;
        }

        public static string GetHudVersion(Assembly assembly)
        {
            return "DdHud/" + assembly.GetName().Version;
        }
    }
    # endregion
}
