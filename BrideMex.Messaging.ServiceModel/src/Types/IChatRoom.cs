/*
 * Shared shape for chat rooms: display text, company name, and a string type with numeric id.
 */
using System;

namespace BrideMex.Messaging.ServiceModel.Types
{
    public interface IChatRoom
    {
        string DisplayName { get; set; }

        string Summary { get; set; }

        string CompanyName { get; set; }

        string Type { get; set; }

        int TypeId { get; set; }
    }
}
