/*
 * Hello request and response contract. ServiceStack binds Name from the second and third routes
 * and leaves it null on plain /hello.
 */
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    [Route("/hello")]
    [Route("/hello/{Name}")]
    [Route("/hello/{Name}/test")]
    public class Hello : IReturn<HelloResponse>
    {
        public string Name { get; set; }
    }

    public class HelloResponse
    {
        public string Result { get; set; }
        public ResponseStatus ResponseStatus { get; set; } //Where Exceptions get auto-serialized
    }
}
