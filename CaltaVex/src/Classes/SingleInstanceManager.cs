using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using BrideMex.Common;
using ServiceStack.Logging;

namespace CaltaVex.Classes
{
    public class SingleInstanceManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SingleInstanceManager));
        private const string XprocessPipeName = "BRIDEMEX";
        private static string _uniqueSessionName;

        public static string UniqueSessionName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_uniqueSessionName))
                {
                    _uniqueSessionName = GetUserUniqueId();
                }
                return _uniqueSessionName;
            }
        }

        private static string GetUserUniqueId()
        {
            // append process sessionId since Environment.CommandLine for administrator user has difference
            string userName = Environment.UserName;
            userName = string.IsNullOrEmpty(userName) ? "unknown" : userName.Trim().ToLowerInvariant();
            Process process = Process.GetCurrentProcess();
            userName = string.Join("~", userName, process.SessionId);
            return userName;
        }

        public SingleInstanceManager()
        {
            ListenForArgumentsFromSuccessiveInstances();
        }

        public static bool InstanceAlreadyExist()
        {
            return !EnvironmentHelper.IsOnlyApp;
        }

        /// <summary>
        /// Sends message arguments to that instance 
        /// </summary>
        /// <param name="arguments">Arguments to send</param>
        public void SendArgumentsToRunningInstance(string[] arguments)
        {
            try
            {
                var pipeName = GetPipeName();
                Log.Debug(string.Format("Try to send argument through pipe: {0}", pipeName));
                using (var pipeClient = new NamedPipeClientStream(pipeName))
                using (var sw = new StreamWriter(pipeClient))
                {
                    pipeClient.Connect(1000);
                    if (arguments != null && arguments.Any())
                    {
                        foreach (var arg in arguments) sw.WriteLine(arg);
                    }
                    sw.WriteLine("/cmd: ChangeViewState=Normal");
                }
            }
            catch (Exception ex)
            {
                Log.Debug(@"Send argument through pipe line fail.", ex);
            }
        }

        /// <summary>
        /// Handler for arguments received from a successive instance.
        /// </summary>
        public delegate void MessageEventHandler(object sender, IEnumerable<string> message);

        /// <summary>
        /// Event is raised when arguments are received from successive instance.
        /// </summary>
        public event MessageEventHandler MessageReceived;

        /// <summary>
        /// Listens for arguments on a named pipe.
        /// </summary>
        public void ListenForArgumentsFromSuccessiveInstances()
        {
            if (InstanceAlreadyExist()) return;

            Task.Factory.StartNew(ListenForArguments)
                .Catch(HandleAggregateException);
        }

        private static void HandleAggregateException(AggregateException aex)
        {
            // This should never fail, but let's rather be sure than sorry
            if (aex == null) return;

            var flatterException = aex.Flatten();
            aex.Handle(ex => true);

            foreach (var innerEx in flatterException.InnerExceptions) Log.Warn("Listen for Argument Exception", innerEx);
        }


        /// <summary>
        /// long - due to set security access rule and wait for connection
        /// </summary>
        private void ListenForArguments()
        {
            var failed = false;
            try
            {
                var pipeName = GetPipeName();
                Log.Debug(string.Format("Try to open pipe server: {0}", pipeName));
                using (var pipeServer = NamedPipeServerStreamAcl.Create(pipeName, PipeDirection.InOut, 10, PipeTransmissionMode.Message,
                    PipeOptions.None, 0, 0, null, HandleInheritability.None, PipeAccessRights.ChangePermissions))
                {
                    var ps = pipeServer.GetAccessControl();
                    ps.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User,
                        PipeAccessRights.FullControl, AccessControlType.Allow));
                    pipeServer.SetAccessControl(ps);
                    using (var sr = new StreamReader(pipeServer))
                    {
                        pipeServer.WaitForConnection();

                        Log.Debug(@"Argument Recieved");
                        var arguments = new List<string>();
                        string line;
                        while (pipeServer.IsConnected && (line = sr.ReadLine()) != null)
                        {
                            arguments.Add(line);
                        }

                        var localCopy = MessageReceived;
                        if (localCopy == null) return;

                        Task.Factory.StartNew(() => localCopy(this, arguments));
                    }
                }
            }
            catch (IOException)
            {
                // Pipe was broken because the other client process closed itself. Ignore this,
                // we must reinitialize our pipe
            }
            catch (Exception ex)
            {
                Log.Error(@"pipe stream", ex);
                failed = true;
            }
            finally
            {
                // A fresh task listens for the next instance, so the stack does not grow per
                // connection.
                if (!failed) Task.Factory.StartNew(ListenForArguments);
            }
        }

        private static string GetPipeName()
        {
            return string.IsNullOrWhiteSpace(UniqueSessionName)
                ? XprocessPipeName
                : string.Format("{0}-{1}", XprocessPipeName, UniqueSessionName);
        }
    }
}
