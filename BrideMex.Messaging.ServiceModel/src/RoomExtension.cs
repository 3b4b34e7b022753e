/*
 * Copies the display fields of one chat room onto another and returns the target for chaining.
 */
using BrideMex.Messaging.ServiceModel.Types;

namespace BrideMex.Messaging.ServiceModel
{
    public static class RoomExtension
    {
        public static TRoom PopulateWithRoom<TRoom>(this TRoom to, IChatRoom from)
            where TRoom : IChatRoom
        {
            // A null on either side returns the target unchanged. Otherwise only these five
            // properties are copied.
            if (from == null || to == null)
            {
                return to;
            }
            to.DisplayName = from.DisplayName;
            to.Summary = from.Summary;
            to.CompanyName = from.CompanyName;
            to.Type = from.Type;
            to.TypeId = from.TypeId;

            return to;
        }
    }
}
