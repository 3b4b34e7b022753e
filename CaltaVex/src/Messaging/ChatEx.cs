using System;
using BrideMex.Common;

namespace CaltaVex.Messaging
{
    public static class ChatEx
    {
        public const string PrefixSystemMsg = "/sys:";
        public const string PrefixCommandMsg = "/cmd:";

        public static string SysMessage(string message)
        {
            return JoinPrefix(PrefixSystemMsg, message);
        }


        public static string RemoveSysPrefix(this string sysMsg)
        {
            if (!IsSysMessage(sysMsg)) return sysMsg;
            return sysMsg.Length > 6 ? sysMsg.Substring(5).TrimEx() : string.Empty;
        }

        public static bool IsSysMessage(string message)
        {
            return message.TrimEx().StartsWithEx(PrefixSystemMsg, StringComparison.InvariantCultureIgnoreCase);
        }

        private static string JoinPrefix(params string[] args)
        {
            return string.Join(" ", args);
        }


        public static string CmdMessage(string message)
        {
            return JoinPrefix(PrefixCommandMsg, message);
        }

        public static bool IsCmdMessage(string message)
        {
            return message.TrimEx().StartsWithEx(PrefixCommandMsg, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
