/*
 * Wraps one socket connection to a remote transporter and moves IMessage objects across it as
 * framed payloads. Each frame is a four-byte StreamHeader flag set, a four-byte length, then the
 * message serialized by the binary or SOAP formatter, encrypted through Crypto when flagged.
 * SendMessage writes frames under a lock, while StartWorker launches a thread that runs
 * ReaderWorker until disposal and passes each decoded message to Transport.TransportMessage.
 * Crypto must be set before any encrypted frame is sent or received.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.Security.Cryptography;
using System.Threading;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Messaging
{
    internal class StateObject : IDisposable
    {
        /// <summary>
        /// Chunk size for stream copies and starting capacity of the outgoing buffer.
        /// </summary>
        private const int BufferSize = 65536;
        /// <summary>
        /// Used only on the send path; ReaderWorker allocates its own buffer, so a concurrent read
        /// and send never share one.
        /// </summary>
        private readonly byte[] _tempBuffer;
        private readonly BinaryFormatter _binaryFormatter;
        private readonly SoapFormatter _soapFormatter;
        private bool _disposed;

        public StateObject(Socket socket, string remoteTransporterId) : this(socket, remoteTransporterId, ConnectionEncryption.Auto, ConnectionFormatter.Binary)
        {
        }
        /// <summary>
        /// Serializes SendMessage calls so frames from different threads are never interleaved on
        /// the stream.
        /// </summary>
        private readonly object SendMessageLock = new object();
        public StateObject(Socket socket, string remoteTransporterId, ConnectionEncryption encryption, ConnectionFormatter formatter)
        {
            Socket = socket;
            RemoteTransporterId = remoteTransporterId;
            Encryption = encryption;
            DataFormatter = formatter;
            Stream = new NetworkStream(socket, FileAccess.ReadWrite);
            _tempBuffer = new byte[BufferSize];
            _binaryFormatter = new BinaryFormatter {AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple};
            _soapFormatter = new SoapFormatter {AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple};
        }
        internal RijndaelStandard Crypto { get; set; }
        internal NetworkStream Stream { get; private set; }
        internal bool Authenticated { get { return RemoteTransporterId != null; } }
        internal string RemoteTransporterId { get; set; }
        internal bool Connected { get { return Socket != null && Socket.Connected; } }
        internal Socket Socket { get; private set; }
        internal ConnectionEncryption Encryption { get; set; }
        internal ConnectionFormatter DataFormatter { get; set; }
        /// <summary>
        /// Each pass reads the flags, the length, then exactly that many bytes into memory before
        /// decoding. With flags Encrypted|Binary and length 300, it reads 300 bytes, wraps them in
        /// a decryption stream and runs the binary formatter.
        /// </summary>
        private void ReaderWorker()
        {
            var header = new byte[4];
            var tempBuffer = new byte[BufferSize];

            while (!_disposed)
            {
                CryptoStream decryptionStream = null;
                MemoryStream dataStream = null;
                try
                {
                    ReadHeader(header);
                    var streamHeader = (StreamHeader) BitConverter.ToInt32(header, 0);
                    ReadHeader(header);
                    var sizeToRead = BitConverter.ToInt32(header, 0);
                    Stream streamer;
                    dataStream = new MemoryStream(sizeToRead);
                    streamer = dataStream;
                    BufferedStreamCopy(Stream, dataStream, sizeToRead, tempBuffer);
                    dataStream.Seek(0, SeekOrigin.Begin);
                    if (streamHeader.HasFlag(StreamHeader.Encrypted))
                        streamer = decryptionStream = Crypto.GetDecryptionStream(dataStream);
                    IMessage message = null;
                    if (streamHeader.HasFlag(StreamHeader.Binary))
                        message = (IMessage) _binaryFormatter.Deserialize(streamer);
                    else if (streamHeader.HasFlag(StreamHeader.Soap))
                        message = (IMessage) _soapFormatter.Deserialize(streamer);
                    Transport.TransportMessage(message);
                }
                catch (Exception exception)
                {
                    // On a dead socket the connection is disposed, which ends the loop; on a live
                    // one the error is logged and reading goes on, with a short sleep so repeated
                    // failures do not spin.
                    if (!Connected)
                    {
                        Dispose(true);
                    }
                    else
                        Logging.Log(LogContent.Error, "Error occurred in ReadWorker()", exception);
                    Thread.Sleep(1);
                }
                finally
                {
                    Utilities.DisposeObject(decryptionStream);
                    Utilities.DisposeObject(dataStream);
                }
            }
        }
        /// <summary>
        /// Returns true once the whole frame is written. It returns false when disposed, when given
        /// a null message, or on any failure; a failure is logged or, if the socket is gone, leads
        /// to disposal.
        /// </summary>
        internal bool SendMessage(IMessage message)
        {
            lock (SendMessageLock)
            {
                if (_disposed || message == null)
                    return false;

                MemoryStream dataStream = null;
                CryptoStream encryptionStream = null;

                try
                {
                    var streamType = StreamHeader.None;
                    Stream streamer;
                    dataStream = new MemoryStream(BufferSize);
                    streamer = dataStream;
                    // Encrypts when the connection is set to Always or the message requests
                    // SecureDelivery; under the default Auto, only the latter applies.
                    if (Encryption == ConnectionEncryption.Always || message.Head.SecureDelivery)
                    {
                        streamType = streamType | StreamHeader.Encrypted;
                        streamer = encryptionStream = Crypto.GetEncryptionStream(dataStream);
                    }

                    if (DataFormatter ==  ConnectionFormatter.Binary)
                    {
                        streamType = streamType | StreamHeader.Binary;
                        _binaryFormatter.Serialize(streamer, message);
                    }
                    else
                    {
                        streamType = streamType | StreamHeader.Soap;
                        _soapFormatter.Serialize(streamer, message);
                    }

                    // FlushFinalBlock writes the padded last cipher block, so dataStream.Length is
                    // the full payload size before the header goes out.
                    streamer.Flush();
                    encryptionStream?.FlushFinalBlock();

                    lock (Thread.CurrentThread)
                    {
                        dataStream.Seek(0, SeekOrigin.Begin);
                        Stream.Write(BitConverter.GetBytes((int) streamType), 0, 4);
                        // Length is a long; only the first four of its eight bytes are written,
                        // which on little-endian hardware are the low-order ones the reader
                        // decodes with ToInt32.
                        Stream.Write(BitConverter.GetBytes(dataStream.Length), 0, 4);
                        Stream.Flush();
                        BufferedStreamCopy(dataStream, Stream, dataStream.Length, _tempBuffer);
                    }

                    return true;
                }
                catch (Exception exception)
                {
                    if (!Connected)
                    {
                        Dispose(true);
                    }
                    else
                        Logging.Log(LogContent.Error, "Exception occurred in SendMessage during serializing", exception);
                }
                finally
                {
                    Utilities.DisposeObject(encryptionStream);
                    Utilities.DisposeObject(dataStream);
                }
                return false;
            }
        }
        ~StateObject()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Runs the same cleanup from Dispose or the finalizer. Each step has its own catch, so one
        /// failure does not stop the rest; the last step removes this connection from
        /// Transport.ConnectionEntries.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                Utilities.DisposeObject(Crypto);
                Crypto = null;

                try
                {
                    if (Socket != null)
                    {
                        Socket.Close();
                        Socket = null;
                    }
                }
                catch
                {
                }
                try
                {
                    if (Stream != null)
                    {
                        Stream.Close();
                        Stream = null;
                    }
                }
                catch
                {
                }
                try
                {
                    if (RemoteTransporterId != null)
                        Transport.ConnectionEntries.Remove(RemoteTransporterId);
                }
                catch
                {
                }
            }
            _disposed = true;
        }
        /// <summary>
        /// Copies exactly size bytes in chunks of at most buffer.Length, flushing after each. Size
        /// 100000 with a 65536-byte buffer reads 65536, then 34464. A source that ends early throws
        /// EndOfStreamException.
        /// </summary>
        internal static void BufferedStreamCopy(Stream sourceStream, Stream destinationStream, long size, byte[] buffer)
        {
            while (size > 0)
            {
                var bytesRead = sourceStream.Read(buffer, 0, size > buffer.Length ? buffer.Length : (int) size);
                if (bytesRead <= 0)
                    throw new EndOfStreamException();
                destinationStream.Write(buffer, 0, bytesRead);
                destinationStream.Flush();
                size -= bytesRead;
            }
        }
        /// <summary>
        /// A short read means the peer closed the stream: disposing before the throw ends
        /// ReaderWorker's loop.
        /// </summary>
        private void ReadHeader(byte[] header)
        {
            if (Connection.ReadFully(Stream, header) < header.Length)
            {
                Dispose(true);
                throw new EndOfStreamException();
            }
        }
        /// <summary>
        /// Call once after construction to start receiving; the foreground thread is named after
        /// the remote transporter id.
        /// </summary>
        internal void StartWorker()
        {
            
            var thread = new Thread(ReaderWorker) {Name = "ReadWorker for " + RemoteTransporterId};
            thread.Start();
        }
    }
}
