using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BrideMex.Common
{
    /// <summary>How a failure should be put to the user.</summary>
    public enum ExceptionStatus
    {
        /// <summary>A fault of the program or the server; it is logged, not shown.</summary>
        Error,

        /// <summary>The server could not be reached; the user is told so and can retry.</summary>
        Info
    }

    /// <summary>A failure as the user is told about it.</summary>
    public class ExceptionDetail
    {
        public ExceptionStatus Status { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }
    }

    public static class ExceptionEx
    {
        private const string NetworkTitle = "Unable to connect";
        private const string NetworkMessage = "The server could not be reached. Please check your network connection and try again.";

        /// <summary>
        /// A network failure anywhere in the exception's chain (no connection, name not resolved,
        /// timeout) is <see cref="ExceptionStatus.Info"/>; anything else, including an error reply from
        /// the server, is <see cref="ExceptionStatus.Error"/> with the exception's own message.
        /// </summary>
        public static ExceptionDetail DiagnoseException(this Exception exception)
        {
            for (Exception ex = exception; ex != null; ex = ex.InnerException)
            {
                if (IsNetworkFailure(ex))
                    return new ExceptionDetail { Status = ExceptionStatus.Info, Title = NetworkTitle, Message = NetworkMessage };
            }
            return new ExceptionDetail { Status = ExceptionStatus.Error, Title = "Error", Message = exception == null ? null : exception.Message };
        }

        private static bool IsNetworkFailure(Exception ex)
        {
            // A protocol error or a status code means the server answered.
            var webEx = ex as WebException;
            if (webEx != null) return webEx.Status != WebExceptionStatus.ProtocolError;
            var httpEx = ex as HttpRequestException;
            if (httpEx != null) return httpEx.StatusCode == null;
            // HttpClient reports its timeout as a cancelled task.
            return ex is SocketException || ex is TimeoutException || ex is TaskCanceledException;
        }
    }
}
