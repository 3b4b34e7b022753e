/*
 * Dashboard request that looks up connection info for a list of user ids, with a FullDetail flag.
 * Its IReturn type is a bare IList<UserConnectionInfo>, so the response has no ResponseStatus
 * wrapper.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using ServiceStack;
using BrideMex.Messaging.ServiceModel.Types;

namespace BrideMex.Messaging.ServiceModel
{
    [Route("/dashboard/userid", "GET POST", Summary = "Retrieve target SSE connection info.", Notes = "Authenticate required after release; (Metadatas)")]
    [DataContract]
    [Api("Authenticate required after release; Retrieve target SSE connection info. (Metadatas)")]
    public class UserConnectionInfoById: IReturn< IList<UserConnectionInfo> >
    {
        [DataMember]
        [ApiMember(IsRequired = true)]
        public string[] UserIds { get; set; }

        [DataMember]
        public bool FullDetail { get; set; }
    }
}
