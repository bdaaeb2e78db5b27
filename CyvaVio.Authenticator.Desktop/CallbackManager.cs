using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// A helper class for setting up a temporary Named Pipe server to receive a URL
    /// </summary>
    public class CallbackManager
    {
        private readonly string _name;
        private readonly CancellationToken _cancelToken;


        /// <summary>
        /// The amount of time allowed to establish a connection with the client
        /// </summary>
        public int ClientConnectTimeoutSeconds { get; set; } = 1;

        /// <summary>
        /// Creates a manager for the named pipe
        /// </summary>
        /// <param name="name">The name of the pipe to receive callback messages on</param>
        public CallbackManager(string name, CancellationToken cancelToken = default(CancellationToken))
        {
            _name = name ?? throw new ArgumentNullException(nameof(name));
            _cancelToken = cancelToken;

        }

        /// <summary>
        /// Wait for the next client connection, read the message, and return it 
        /// </summary>
        /// <returns>The awaited string message from the client, or an empty string if the wait was canceled</returns>
        public string WaitForMessage()
        {
            // Create Named Pipe Access Rule.
            PipeSecurity ps = new PipeSecurity();
            SecurityIdentifier currentUser;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                currentUser = identity.User;
            }
            // Only the current user may read or write the pipe, so other accounts cannot inject a
            // callback.
            ps.AddAccessRule(new PipeAccessRule(currentUser, PipeAccessRights.ReadWrite, AccessControlType.Allow));

            using (NamedPipeServerStream server = new NamedPipeServerStream(
                                            _name,
                                            PipeDirection.In,
                                            1 /* numberOfServerInstances*/,
                                            PipeTransmissionMode.Byte,
                                            PipeOptions.Asynchronous,
                                            10000, /* inBufferSize */
                                            10000, /* outBufferSize */
                                            ps))
            {
                Task connectTask = server.WaitForConnectionAsync(_cancelToken);
                // Blocks the calling thread until a client connects or the token is cancelled;
                // there is no timeout, and ClientConnectTimeoutSeconds is not used here. A
                // cancelled wait goes on to the check below.
                try
                {
                    connectTask.Wait();
                }
                catch (AggregateException) when (connectTask.IsCanceled)
                {
                }

                if (!connectTask.IsCanceled)
                {
                    using (StreamReader reader = new StreamReader(server))
                    {
                        // Reads until the client closes its end, so the client must disconnect for
                        // this call to return.
                        return reader.ReadToEnd();
                    }
                }
                else
                    return string.Empty;
            }

        }


    }
}
