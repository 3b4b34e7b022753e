// Stand-in for ServiceStack (not served here): the request/response markers and the error status of a response.
using System.Runtime.Serialization;

namespace ServiceStack
{
    public interface IReturn { }

    public interface IReturn<T> : IReturn { }

    public interface IReturnVoid : IReturn { }

    [DataContract]
    public class ResponseStatus
    {
        [DataMember(Order = 1)] public string ErrorCode { get; set; }
        [DataMember(Order = 2)] public string Message { get; set; }
    }
}
