/*
 * Passes XML-serialized data from one process to another over a named pipe scoped to the current
 * user and session. StartServerListener stores the callback and opens an inbound pipe that waits
 * asynchronously for a client. When a client connects, the connection callback deserializes one T,
 * hands it to the callback, disposes the stream and opens a new one for the next client. SendData
 * is the client side and writes a string array, so T must read that XML for a message to arrive.
 * Dispose closes the waiting stream, which ends the listen loop.
 */
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Serialization;

namespace PDFPrinterBridge
{
    internal class NamedPipeManager<T> : IDisposable
    {
        readonly object _namedPipeServerThreadLock = new object();
        readonly string PipeName;
        private NamedPipeServerStream _namedPipeServerStream;
        private Action<T> _customCallback;

        public NamedPipeManager()
        {
            // Both the sender and the listener build this name, so they meet only when they run as
            // the same user in the same session.
            PipeName = "PIPE_SINGLEINSTANCEANDNAMEDPIPE_" + Environment.UserName + "_" + System.Diagnostics.Process.GetCurrentProcess().SessionId;
        }

        internal void StartServerListener(Action<T> callback)
        {
            _customCallback = callback;
            NamedPipeServerCreateServer();
        }

        private void NamedPipeServerCreateServer()
        {
            // NetworkService is denied read and write, while the current user is allowed both.
            SecurityIdentifier securityIdentifierNetworkService = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null),
                securityIdentifierUser = WindowsIdentity.GetCurrent().User;
            PipeSecurity pipeSecurity = new PipeSecurity();
            PipeAccessRule pipeAccessRule = new PipeAccessRule(
                securityIdentifierNetworkService,
                PipeAccessRights.ReadWrite,
                AccessControlType.Deny
                );
            pipeSecurity.AddAccessRule(pipeAccessRule);
            pipeAccessRule = new PipeAccessRule(securityIdentifierUser, PipeAccessRights.ReadWrite, AccessControlType.Allow);
            pipeSecurity.AddAccessRule(pipeAccessRule);

            // The token's owner gets full control, but only when an owner SID is present.
            SecurityIdentifier ownerSid = System.Security.Principal.WindowsIdentity.GetCurrent().Owner;
            if (ownerSid != null)
            {
                pipeAccessRule = new PipeAccessRule(
                    ownerSid,
                    PipeAccessRights.FullControl,
                    AccessControlType.Allow
                    );

                pipeSecurity.AddAccessRule(pipeAccessRule);
            }

            // With one allowed instance, a second server under this name cannot be created while
            // this one exists; buffer sizes of 0 leave sizing to the system.
            _namedPipeServerStream = new NamedPipeServerStream(
                PipeName,
                PipeDirection.In,
                1,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous,
                0, 0,
                pipeSecurity
                );
            _namedPipeServerStream.BeginWaitForConnection(new AsyncCallback(NamedPipeServerConnectionCallback), _namedPipeServerStream);
        }

        internal void SendData(string[] data)
        {
            // https://stackoverflow.com/questions/28444786/named-pipe-pinvokestackimbalance-when-using-object-in-using-block
            using (var namedPipeClientStream = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
            {
                // Waits up to 3000 ms for a listening server before throwing.
                namedPipeClientStream.Connect(3000);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(string[]));
                xmlSerializer.Serialize(namedPipeClientStream, data);
            }
        }

        private void NamedPipeServerConnectionCallback(IAsyncResult iAsyncResult)
        {
            try
            {
                _namedPipeServerStream.EndWaitForConnection(iAsyncResult);

                // The lock keeps callback invocations from overlapping.
                lock (_namedPipeServerThreadLock)
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                    var argsObject = xmlSerializer.Deserialize(_namedPipeServerStream);
                    _customCallback?.Invoke((T)argsObject);
                }
            }
            catch (ObjectDisposedException)
            {
                // don't call next server creation
                return;
            }
            catch (Exception)
            {
                // Ignore errors and create another _namedPipeServerStream
            }
            finally
            {
                // This also runs on the disposed path before its return.
                _namedPipeServerStream.Dispose();
            }

            // Each connection carries a single message; a fresh server is needed to accept the
            // next one.
            NamedPipeServerCreateServer();
        }

        public void Dispose()
        {
            _namedPipeServerStream?.Dispose();
        }
    }
}
