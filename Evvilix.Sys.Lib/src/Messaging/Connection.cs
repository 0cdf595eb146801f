/*
 * Opens point-to-point TCP links between transporters and runs a handshake that sets up a shared
 * Rijndael key before a StateObject worker takes over each link. The listening side, started by
 * the constructor, accepts sockets asynchronously, sends a fresh RSA public key, recovers the
 * client's symmetric key and IV, reads the client's transporter name and its chosen encryption and
 * formatter, and answers with a welcome code plus its own name. Connect performs the mirror image
 * on the client side. Both sides register the finished StateObject in Transport.ConnectionEntries
 * under the remote transporter name. Every handshake message is framed by BytesToStream and
 * BytesFromStream as a 4-byte big-endian length followed by the payload.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.IO;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Messaging
{
    /// <summary>
    /// A basic encrypted socket connection using Rijndael for point to point messaging.
    /// </summary>
    internal class Connection : IDisposable
    {
        /// <summary>
        /// Key sizes in bits: the Rijndael session key, and the RSA key pair used to carry that key
        /// across.
        /// </summary>
        internal const int SymmetricalKeySize = 128;
        internal const int AsymmetricalKeySize = 1024;
        internal const int KeyExchangeInterval = 600;
        /// <summary>
        /// Both live as long as this object; the event lets AcceptCallback wait for the handshake
        /// that runs on a pool thread.
        /// </summary>
        private readonly Socket m_listener;
        private readonly ManualResetEvent m_authResetEvent;
        private bool m_disposed;

        /// <summary>
        /// Starts listening for incoming connections on the specified port.
        /// </summary>
        /// <param name="port"></param>
        public Connection(int port)
        {
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, port);
            m_listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_authResetEvent = new ManualResetEvent(false);

            m_listener.Bind(endPoint);
            // Queues up to 100 pending connections; BeginAccept starts the accept loop, and
            // AcceptCallback re-arms it after each connection.
            m_listener.Listen(100);
            m_listener.BeginAccept(AcceptCallback, null);
        }

        /// <summary>
        /// Tries each resolved address in turn, waiting up to 3 seconds for each, and returns the
        /// first connected socket; returns null when every address fails or times out, logging
        /// failures instead of throwing.
        /// </summary>
        private static Socket ConnectSocket(string server, int port)
        {
            // Get host related information.
            IPHostEntry hostEntry = Dns.GetHostEntry(server);
            // Loop through the AddressList to obtain the supported AddressFamily.
            // This is required if the provided host name returns IPv6 as well as IPv4.
            foreach (IPAddress address in hostEntry.AddressList)
            {
                IPEndPoint ipe = new IPEndPoint(address, port);
                Socket tempSocket = new Socket(ipe.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    // The socket travels as async state so ConnectSocketCallback can call
                    // EndConnect on it.
                    IAsyncResult result = tempSocket.BeginConnect(ipe, ConnectSocketCallback, tempSocket);
                    // The wait handle is signalled for failed attempts as well as successful ones,
                    // so Connected must also be checked.
                    if (result.AsyncWaitHandle.WaitOne(3000, false) && tempSocket.Connected)
                    {
                        return tempSocket;
                    }
                }
                catch (Exception e)
                {
                    Logging.Log(LogContent.Error, "Unable to establish a connection.", e);
                }
            }
            // Null makes Connect throw a MessagingException that names the host and port.
            return null;
        }

        /// <summary>
        /// Completes the asynchronous connect; an exception from EndConnect, such as a refused
        /// connection, is only logged, and ConnectSocket then sees Connected as false.
        /// </summary>
        private static void ConnectSocketCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket clientSocket = ar.AsyncState as Socket;

                // Complete the connection.
                if (clientSocket != null)
                {
                    clientSocket.EndConnect(ar);
                }
            }
            catch (Exception e)
            {
                Logging.Log(LogContent.Error, "Unable to establish a connection.", e);
            }
        }

        /// <summary>
        /// Connect to a remote server.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="port"></param>
        public static string Connect(string server, int port)
        {
            // Uses Auto encryption and Binary formatting.
            return Connect(server, port, ConnectionEncryption.Auto, ConnectionFormatter.Binary);
        }

        /// <summary>
        /// Connect to a remote server with the specified type of encryption and data formatting.
        /// </summary>
        public static string Connect(string server, int port, ConnectionEncryption encryption, ConnectionFormatter formatter)
        {
            Socket socket = ConnectSocket(server, port);
            if (socket == null)
            {
                throw new MessagingException(string.Format(CultureInfo.InvariantCulture,
                    "Unable to connect to {0}:{1}", server, port));
            }

            // The order of frames must match AuthenticationDelegate exactly: read the server's
            // public key, send the wrapped key and IV, send the encrypted name, encryption and
            // formatter, then read the welcome code and the server's encrypted name.
            StateObject stateObj = new StateObject(socket, null, encryption, formatter);
            // The server sends its RSA public key as UTF-8 XML.
            string publicKey = Encoding.UTF8.GetString(BytesFromStream(stateObj.Stream));

            var rsaProviderRemote = new RSACryptoServiceProvider(AsymmetricalKeySize);
            rsaProviderRemote.FromXmlString(publicKey);

            var remoteFormatter = new RSAPKCS1KeyExchangeFormatter();
            remoteFormatter.SetKey(rsaProviderRemote);

            // The session key and IV of this instance are sent only in RSA-wrapped form, so
            // reading them requires the private key the server kept.
            var crypto = new RijndaelStandard(SymmetricalKeySize);
            // Send keyExchange and ivExchange here
            BytesToStream(stateObj.Stream, remoteFormatter.CreateKeyExchange(crypto.Key));
            BytesToStream(stateObj.Stream, remoteFormatter.CreateKeyExchange(crypto.IV));

            BytesToStream(stateObj.Stream, crypto.EncryptToArray(Transport.Name));

            // Enum values travel as 4-byte integers from BitConverter, and the server reads them
            // back with BitConverter.ToInt32.
            BytesToStream(stateObj.Stream, crypto.Encrypt(BitConverter.GetBytes((int)encryption)));
            BytesToStream(stateObj.Stream, crypto.Encrypt(BitConverter.GetBytes((int)formatter)));

            // The first byte of this frame is the WelcomeResponse code; the next frame holds the
            // server's Transport.Name encrypted with the session key.
            byte[] responseBytes = BytesFromStream(stateObj.Stream);
            string remoteTransporterId = crypto.Decrypt((object)BytesFromStream(stateObj.Stream));

            if (responseBytes[0] == (int)WelcomeResponse.Value.OK)
            {
                // A second connection to a transporter that is already registered is refused, and
                // the new connection is disposed.
                if (Transport.ConnectionEntries.ContainsKey(remoteTransporterId))
                {
                    stateObj.Dispose();
                    throw new MessagingException("Only one connection per transporter is normally permitted.");
                }
                stateObj.RemoteTransporterId = remoteTransporterId;
                // The running connection gets its own RijndaelStandard built from the same key and
                // IV.
                stateObj.Crypto = new RijndaelStandard(crypto.Key, crypto.IV);

                StateObject tempState;
                if (Transport.ConnectionEntries.TryGetValue(remoteTransporterId, out tempState))
                    Utilities.DisposeObject(tempState);
                Transport.ConnectionEntries[remoteTransporterId] = stateObj;
                stateObj.StartWorker();

                return remoteTransporterId;
            }
            else
            {
                // Any code other than OK, such as BadName when the client name is empty, disposes
                // the connection and puts the code into the exception text.
                stateObj.Dispose();
                throw new MessagingException("Unable to establish a connection with the remote host. Error code returned " + responseBytes[0]);
            }
        }

        /// <summary>
        /// Runs for each accepted socket: it blocks up to 5 seconds for the handshake on a pool
        /// thread, then registers or disposes the connection, and finally re-arms BeginAccept. The
        /// next accept begins only after that, so handshakes are handled one at a time, and once
        /// disposed both steps are skipped, which ends the loop.
        /// </summary>
        private void AcceptCallback(IAsyncResult ar)
        {
            if (!m_disposed)
            {
                try
                {
                    Socket socket = m_listener.EndAccept(ar);
                    StateObject stateObj = new StateObject(socket, null);

                    // Reset before queuing so a Set left over from an earlier handshake cannot
                    // release this wait.
                    m_authResetEvent.Reset();
                    ThreadPool.QueueUserWorkItem(AuthenticationDelegate, stateObj);
                    // A timeout and a handshake that did not authenticate both lead to disposal.
                    if (m_authResetEvent.WaitOne(5000, false) && stateObj.Authenticated)
                    {
                        StateObject tempState;
                        // A newer connection from the same remote name replaces the old one, whose
                        // StateObject is disposed first.
                        if (Transport.ConnectionEntries.TryGetValue(stateObj.RemoteTransporterId, out tempState))
                            Utilities.DisposeObject(tempState);
                        Transport.ConnectionEntries[stateObj.RemoteTransporterId] = stateObj;
                        stateObj.StartWorker();
                    }
                    else
                    {
                        Utilities.DisposeObject(stateObj);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log(LogContent.Error, "Unhanded exception in AcceptCallBack()", ex);
                }
            }
            if (!m_disposed)
            {
                try
                {
                    m_listener.BeginAccept(AcceptCallback, m_listener);
                }
                catch (Exception e)
                {
                    Logging.Log(LogContent.Error, "Unable to start listening for more incoming connections.", e);
                }
            }
        }

        /// <summary>
        /// Server half of the handshake; its reads and writes must mirror Connect step for step.
        /// Any exception is logged and the event is still set, so the state stays unauthenticated
        /// and AcceptCallback disposes it.
        /// </summary>
        private void AuthenticationDelegate(object stateInfo)
        {
            var stateObj = (StateObject)stateInfo;
            try
            {
                // A new RSA pair is made for each connection, and only its public part is sent.
                var rsaProvider = new RSACryptoServiceProvider(AsymmetricalKeySize);

                BytesToStream(stateObj.Stream, Encoding.UTF8.GetBytes(rsaProvider.ToXmlString(false)));

                var rsaFormatter = new RSAPKCS1KeyExchangeDeformatter();
                rsaFormatter.SetKey(rsaProvider);

                byte[] encryptedKey = BytesFromStream(stateObj.Stream);
                byte[] encryptedIV = BytesFromStream(stateObj.Stream);
                byte[] key = rsaFormatter.DecryptKeyExchange(encryptedKey);
                byte[] iv = rsaFormatter.DecryptKeyExchange(encryptedIV);

                var crypto = new RijndaelStandard(key, iv);

                // All three frames are decrypted with the session key recovered just above; the
                // name bytes are read as UTF-8.
                byte[] remoteTransporterIDEncrypted = crypto.Decrypt(BytesFromStream(stateObj.Stream));
                byte[] encryptionTypeEncrypted = crypto.Decrypt(BytesFromStream(stateObj.Stream));
                byte[] dataFormatTypeEncrypted = crypto.Decrypt(BytesFromStream(stateObj.Stream));

                string remoteTransporterId = Encoding.UTF8.GetString(remoteTransporterIDEncrypted);
                var encryption = (ConnectionEncryption)BitConverter.ToInt32(encryptionTypeEncrypted, 0);
                var formatter = (ConnectionFormatter)BitConverter.ToInt32(dataFormatTypeEncrypted, 0);

                byte welcomeResponse;
                // Only a null or empty name is rejected; the code is sent either way so the client
                // can report it.
                if (string.IsNullOrEmpty(remoteTransporterId))
                {
                    welcomeResponse = (byte)WelcomeResponse.Value.BadName;
                }
                else
                {
                    welcomeResponse = (byte)WelcomeResponse.Value.OK;
                }

                BytesToStream(stateObj.Stream, new[] { welcomeResponse });
                // The server's own name follows the code even on rejection, so the client always
                // receives the two frames it reads.
                BytesToStream(stateObj.Stream, crypto.EncryptToArray(Transport.Name));
                if (welcomeResponse == (byte)WelcomeResponse.Value.OK)
                {
                    // The negotiated settings are stored only on OK; on rejection the state keeps
                    // no remote name or crypto.
                    stateObj.RemoteTransporterId = remoteTransporterId;
                    stateObj.Encryption = encryption;
                    stateObj.DataFormatter = formatter;
                    stateObj.Crypto = new RijndaelStandard(key, iv);
                }
            }
            catch (Exception e)
            {
                Logging.Log(LogContent.Error, "Exception occurred in AuthenticationDelegate()", e);
            }
            // Set outside the try so AcceptCallback is released even after an exception.
            m_authResetEvent.Set();
        }

        /// <summary>
        /// Frame layout is a 4-byte big-endian length, then the bytes. For example, 300 bytes give
        /// the header 00 00 01 2C followed by the payload. A null array writes length 0 and no
        /// payload, which BytesFromStream reads back as an empty array.
        /// </summary>
        internal static void BytesToStream(Stream stream, params byte[] array)
        {
            var length = array != null ? array.Length : 0;
            var bytes = new byte[4];
            bytes[0] = (byte)(length >> 24);
            bytes[1] = (byte)((length >> 16) & 0xff);
            bytes[2] = (byte)((length >> 8) & 0xff);
            bytes[3] = (byte)(length & 0xff);
            stream.Write(bytes, 0, 4);

            if (array == null) return;

            stream.Write(array, 0, length);
        }

        /// <summary>
        /// Rebuilds the big-endian length from four single-byte reads, so 00 00 01 2C gives 256 +
        /// 44 = 300, then fills a buffer of that size with ReadFully.
        /// </summary>
        internal static byte[] BytesFromStream(Stream stream)
        {
            int length = (stream.ReadByte() << 24)
                | (stream.ReadByte() << 16)
                | (stream.ReadByte() << 8)
                | (stream.ReadByte());
            var array = new byte[length];
            ReadFully(stream, array);
            return array;
        }

        /// <summary>
        /// Reads until the buffer is full or the stream ends; returns the number of bytes read.
        /// </summary>
        internal static int ReadFully(Stream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                // Stream.Read may return fewer bytes than requested, so it loops until the buffer
                // is full; a return of 0 means the stream ended.
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read <= 0) break;
                offset += read;
            }
            return offset;
        }

        #region IDisposable members
        /// <summary>
        /// Finalize an instance of the <see cref="Connection"/> class.
        /// </summary>
        ~Connection()
        {
            Dispose(false);
        }

        /// <summary>
        /// Performs tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // The flag makes repeated calls close nothing twice, and it also stops AcceptCallback
            // from handling or re-arming further accepts.
            if (!m_disposed)
            {
                m_disposed = true;
                if (disposing)
                {
                    // The flag is already set when the listener closes, so the callback fired by
                    // the pending accept skips EndAccept and does not re-arm.
                    if (m_listener != null) m_listener.Close();
                    if (m_authResetEvent != null) m_authResetEvent.Close();
                }
            }
        }
        #endregion
    }
}
