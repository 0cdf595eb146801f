/*
 * Routes messages between named endpoints in this process and to connected remote transporters,
 * all through static shared state. TransportMessage accepts a message, writes it to disk first
 * when delivery is guaranteed, settles its address, and either runs ProcessMessage inline or
 * queues it to the thread pool. ProcessMessage then forwards it over a connection or hands it to
 * each local endpoint, expanding '@' names through the channel table. Start must run before
 * messages flow, because it creates the formatter and folders and replays message files left on
 * disk. Stop halts dispatch, and Dispose ends the transporter for good.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Messaging;
/// <summary>
/// The transporter class is the core of the messaging infrastructure.
/// It provides the basic methods to create endpoints to communicate and
/// maintains channels to reach the endpoints.
/// An endpoint is a single object defined by its name which can both send
/// and receive messages.<br/>
/// A channel is an alias used to group endpoints.
/// The transporter is capable of sending a message to a remote transporter
/// though a connection.
/// It can also guarantee the delivery of the message to a endpoint in reverse
/// time if the endpoint is currently unavailable.
/// </summary>
public static class Transport
{
    /// <summary>
    /// Once set by Dispose it is never cleared, so registration calls become no-ops and Start
    /// throws.
    /// </summary>
    private static bool _disposed;
    /// <summary>
    /// Read by ProcessMessage for each message, so messages reaching it while stopped are dropped
    /// without dispatch.
    /// </summary>
    private static bool _isRunning;

    /// <summary>
    /// Maps a channel name to its member endpoint names, with several values under one key. Every
    /// access locks the collection itself.
    /// </summary>
    private static readonly NameValueCollection _channels;
    /// <summary>
    /// Keys ignore case, as set in the static constructor, and every access locks this dictionary.
    /// </summary>
    private static readonly Dictionary<string, Endpoint> _endpoints;
    /// <summary>
    /// Maps a remote transporter name to the connection state used to forward messages to it, and
    /// is shared with the assembly through ConnectionEntries.
    /// </summary>
    private static readonly Dictionary<string, StateObject> _connectionEntries;
    /// <summary>
    /// Created by Start, and SerializeMessage and DeserializeMessage depend on it being set.
    /// </summary>
    private static BinaryFormatter _formatter;
    private static Connection _connectionListener;

    private static string _transporterName;
    /// <summary>
    /// Raised when a message is handed off and lowered when ProcessMessage begins.
    /// </summary>
    private static int _totalQueuedMessages;
    private static int _totalActiveMessages;
    /// <summary>
    /// Raised in ProcessMessage's finally block, so messages dropped because the transporter is
    /// stopped are counted too.
    /// </summary>
    private static long _totalMessagesProcessed;
    private static long _totalSameThreadMessagesProcessed;

    /// <summary>
    /// The total number of messages queued, depending on the operating system ressources.
    /// It Does not include messages currently active.
    /// </summary>
    public static int TotalQueuedMessages => _totalQueuedMessages;

    /// <summary>
    /// Number of messages currently active
    /// </summary>
    public static int TotalActiveMessages => _totalActiveMessages;

    /// <summary>
    /// The total number of messages processed
    /// </summary>
    public static long TotalMessagesProcessed => _totalMessagesProcessed;

    /// <summary>
    /// The total number of messages processed in the same thread
    /// </summary>
    public static long TotalSameThreadMessagesProcessed => _totalSameThreadMessagesProcessed;

    /// <summary>
    /// The time out to wait for a response, when a message as requested one.
    /// </summary>
    public static TimeSpan WaitTimeout { get; set; }

    /// <summary>
    /// The full path to the temporary folder, defaulted to application base directory
    /// </summary>
    public static string TemporaryFolder { get; set; }

    /// <summary>
    /// The full path to the attachment temporary folder
    /// </summary>
    internal static string FolderAttachment { get; private set; }

    /// <summary>
    /// The full path to the serialization temporary folder
    /// </summary>
    internal static string FolderSerialize { get; private set; }

    /// <summary>
    /// Name of the transporter
    /// </summary>
    public static string Name
    {
        get => _transporterName;
        set
        {
            // Can only be set while no name is held. Stop clears the name, so a new one can be set
            // before the next Start.
            if (_transporterName == null)
            {
                _transporterName = value;
            }
            else
            {
                throw new MessagingException("The name cannot be changed after the transporter was started;");
            }
        }
    }

    /// <summary>
    /// Gets the remote state objects.
    /// </summary>
    /// <value>The remote objects list.</value>
    internal static Dictionary<string, StateObject> ConnectionEntries => _connectionEntries;

    /// <summary>
    /// Endpoint and connection names are matched without regard to case, and the reply wait
    /// defaults to two minutes.
    /// </summary>
    static Transport()
    {
        _channels = new NameValueCollection(10);
        _endpoints = new Dictionary<string, Endpoint>(StringComparer.OrdinalIgnoreCase);
        _connectionEntries = new Dictionary<string, StateObject>(StringComparer.OrdinalIgnoreCase);
        WaitTimeout = TimeSpan.FromMinutes(2);
    }

    /// <summary>
    /// Disposes this singleton instance
    /// </summary>
    public static void Dispose()
    {
        if (!_disposed)
        {
            // When the transporter is not running, Stop returns at once, so the listener is
            // disposed on the next line instead.
            Stop(0);
            _connectionListener?.Dispose();
        }

        _disposed = true;
    }

    internal static void AddEndpoint(Endpoint endpoint)
    {
        // Invalid input and calls after Dispose are ignored silently, and an endpoint whose name
        // matches an existing one, ignoring case, replaces it.
        if (_disposed || endpoint == null || endpoint.Name == null)
        {
            return;
        }

        lock (_endpoints)
        {
            _endpoints[endpoint.Name] = endpoint;
        }
    }

    /// <summary>
    /// Gets an endpoint from its given name.
    /// </summary>
    /// <param name="name">The name of the endpoint we are looking for.</param>
    /// <returns>The endpoint if it's found, a null otherwise.</returns>
    public static Endpoint GetEndpoint(string name)
    {
        Endpoint endpoint;

        if (!_disposed && name != null)
        {
            lock (_endpoints)
            {
                // TryGetValue leaves endpoint null when the name is not registered.
                _endpoints.TryGetValue(name, out endpoint);
            }
        }
        else
        {
            endpoint = null;
        }

        return endpoint;
    }

    /// <summary>
    /// Removes an endpoint from current application. All endpoints inside
    /// of this application will be left allone.
    /// </summary>
    /// <param name="name">The name of the endpoint we wish to remove</param>
    public static void RemoveEndPoint(string name)
    {
        if (_disposed || name == null)
        {
            return;
        }

        lock (_endpoints)
        {
            if (_endpoints.ContainsKey(name))
            {
                _endpoints.Remove(name);
            }
        }
    }

    /// <summary>
    /// Adds an endpoint to a channel.
    /// If channel doesn't exist, it will be created then the endpoint added.
    /// </summary>
    /// <param name="channelName">The channel name</param>
    /// <param name="endpointName">The endpoint name</param>
    public static void AddEndpointToChannel(string channelName, string endpointName)
    {
        // Channel names must start with '@', the prefix ProcessMessage uses to tell a channel from
        // an endpoint. A null or unprefixed name, and any call after Dispose, throws.
        if (!_disposed && channelName != null && channelName.StartsWith("@"))
        {
            lock (_channels)
            {
                var values = _channels.GetValues(channelName);

                // Each endpoint name is added once per channel, and this comparison is ordinal and
                // case-sensitive, unlike endpoint lookup.
                if (values == null || !values.Any(chEndpoint => chEndpoint == endpointName))
                {
                    _channels.Add(channelName, endpointName);
                }
            }
        }
        else
        {
            throw new ArgumentNullException(nameof(channelName), "The name of the channel must start with @");
        }
    }

    /// <summary>
    /// Removes an endpoint from a channel.
    /// If channel becomes empty (there is no more endpoints left in list)
    /// it will be removed.
    /// </summary>
    /// <param name="channelName">The channel name</param>
    /// <param name="endpointName">The endpoint name</param>
    public static void RemoveEndpointFromChannel(string channelName, string endpointName)
    {
        if (!_disposed && channelName != null && channelName.StartsWith("@"))
        {
            lock (_channels)
            {
                var values = _channels.GetValues(channelName);

                if (values != null)
                {
                    // NameValueCollection cannot remove a single value of a key, so the key is
                    // removed and the other names are added back. For example, @grp holding a, b
                    // and c minus b leaves a and c, and removing the last name leaves the channel
                    // gone.
                    _channels.Remove(channelName);
                    foreach (var channel in values)
                    {
                        if (channel != endpointName)
                        {
                            _channels.Add(channelName, channel);
                        }
                    }
                }
            }
        }
        else
        {
            throw new ArgumentNullException(nameof(channelName), "The name of the channel must start with @");
        }
    }

    /// <summary>
    /// Removes a whole channel and all endpoints registered within.
    /// </summary>
    /// <param name="channelName">The channel name to remove</param>
    public static void RemoveChannel(string channelName)
    {
        if (!_disposed && channelName != null && channelName.StartsWith("@"))
        {
            lock (_channels)
            {
                // Only the channel's name list is dropped, and its endpoints stay registered.
                _channels.Remove(channelName);
            }
        }
        else
        {
            throw new ArgumentNullException(nameof(channelName), "The name of the channel must start with @");
        }
    }

    /// <summary>
    /// If true, it will count the number of messages sent to each endpoint
    /// and store the result in EndpointStatistics
    /// </summary>
    public static bool EnableEndpointStatistics { get; set; }

    /// <summary>
    /// If EnableEndpointStatistics is true, the statistics about messages sent to each endpoint
    /// If EnableEndpointStatistics is false, it will be empty.
    /// </summary>
    public static readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> EndpointStatistics = new System.Collections.Concurrent.ConcurrentDictionary<string, int>();

    /// <summary>
    /// Accepts a message for delivery and returns without doing anything if the transporter is
    /// disposed or the message is null.
    /// </summary>
    internal static void TransportMessage(IMessage message)
    {
        if (_disposed || message == null)
        {
            return;
        }

        // The message is written to disk before its status or address changes, so the stored copy
        // reflects it as received. A message that already has a file, such as one replayed by
        // Start, is not written again.
        if (message.Head.GuaranteeDelivery && message.Head.SerializationFile == null)
        {
            SerializeMessage(message);
        }

        // A message with an address is queued as is. One with only a sender is turned back to that
        // sender as a one-way Rejected message, and one with neither is dropped.
        if (message.Head.Address != null)
        {
            message.Head.Status = MessageStatus.QueuedByTransporter;
        }
        else if (message.Head.Sender != null)
        {
            message.Head.Address = message.Head.Sender;
            message.Head.Type = MessageType.OneWay;
            message.Head.Status = MessageStatus.Rejected;
        }
        else
        {
            return;
        }
        if(EnableEndpointStatistics)
        {
            // The key is the endpoint and method, prefixed by '[ST] ' for same-thread messages or
            // by a single space otherwise, for example ' orders.Save' and '[ST] orders.Save'.
            EndpointStatistics.AddOrUpdate(
                (message.Head.SameThread ? "[ST]" : "") + " " +
                message.Head.Address.Endpoint + "." + message.Head.Method,
                1,
                (key, value) => value + 1);
        }
        if (message.Head.SameThread)
        {
            // Same-thread messages still raise the queued count so ProcessMessage's decrement
            // balances it, and they are delivered on the caller's thread before this method
            // returns.
            Interlocked.Increment(ref _totalQueuedMessages);
            Interlocked.Increment(ref _totalSameThreadMessagesProcessed);
            ProcessMessage(message);
        }
        else
        {
            // The message is processed later on a pool thread, so this call does not wait for
            // delivery.
            ThreadPool.QueueUserWorkItem(_ => ProcessMessage(message));
            Interlocked.Increment(ref _totalQueuedMessages);
        }
    }

    private static void ProcessMessage(IMessage message)
    {
        try
        {
            // Every call, including ones dropped just below, moves one message from queued to
            // active, and the finally block counts it as processed.
            Interlocked.Decrement(ref _totalQueuedMessages);
            Interlocked.Increment(ref _totalActiveMessages);

            //User can call the Stop() method at any time
            if (!_isRunning)
            {
                // Messages still queued when Stop runs end here without dispatch or status change.
                return;
            }

            var transporterName = message.Head.Address.Transporter;

            // A message goes to another transporter only when it names one other than this one,
            // and a null transporter name means local delivery.
            if (transporterName != null && transporterName != Name)
            {
                // A missing or null connection entry means there is no link. This is logged
                // instead of thrown because this code may run on a pool thread with no caller to
                // catch it.
                if (_connectionEntries.TryGetValue(transporterName, out var stateObj) && stateObj != null)
                {
                    //Dispatch messages to remote transporter
                    if (stateObj.SendMessage(message))
                    {
                        // Only an accepted send deletes the guaranteed-delivery file. A rejected
                        // one keeps its file, which a later Start using the same transporter name
                        // will replay.
                        message.Head.Status = MessageStatus.Accepted;
                        MessageDelivered(message);
                    }
                    else
                    {
                        message.Head.Status = MessageStatus.Rejected;
                    }
                }
                else
                {
                    // If the connection is not established an error is logged instead of raising an exception to the caller.
                    Logging.LogError(Severity.Normal,
                        "The connection between this transporter and remote transporter '{0}' is closed.",
                        transporterName);
                }
            }
            else
            {
                //Dispatch messages to local endpoints
                var endpointName = message.Head.Address.Endpoint;
                string[] names;
                lock (_channels)
                {
                    // An '@' name expands to the channel's members, or to null when no such
                    // channel exists, and any other name becomes a one-element list.
                    names = endpointName.StartsWith("@")
                        ? _channels.GetValues(endpointName)
                        : [endpointName];
                }

                if (names != null)
                {
                    foreach (var name in names)
                    {
                        Endpoint endpoint = null;
                        lock (_endpoints)
                        {
                            // Each name is looked up on its own. A missing endpoint is logged and
                            // the remaining members still receive the same message object.
                            if (name == null || !_endpoints.TryGetValue(name, out endpoint))
                            {
                                endpoint = null;
                            }
                        }

                        if (endpoint != null)
                        {
                            endpoint.ReceiveMessage(message);
                        }
                        else
                        {
                            Logging.Log(LogContent.Error, "There is no such endpoint registered: " + name);
                        }
                    }
                }
                else
                {
                    Logging.Log(LogContent.Error,
                        "There is no such channel registered: " + message.Head.Address.Endpoint);
                }
            }
        }
        finally
        {
            // Runs even when delivery throws, so the active count always drops back.
            Interlocked.Decrement(ref _totalActiveMessages);
            Interlocked.Increment(ref _totalMessagesProcessed);
        }
    }

    /// <summary>
    /// Dequeue and delete the message from the serialization folder.
    /// </summary>
    /// <param name="message">Message to remove.</param>
    public static void MessageDelivered(IMessage message)
    {
        // Files exist only for guaranteed-delivery messages, and SerializationFile holds the path
        // set by SerializeMessage.
        if (message is { Head: not null, Head.GuaranteeDelivery: true })
        {
            // it's no use to check file existence here since we have to make an extra call to check if
            // the file exists. 
            FileUtil.DeleteFile(message.Head.SerializationFile);
        }
    }

    /// <summary>
    /// Begins transporter.
    /// Read all files from the serialization folder.
    /// </summary>
    public static void Start()
    {
        if (_disposed)
        {
            throw new MessagingException("The transporter have been disposed.");
        }

        // A second Start while running does nothing.
        if (_isRunning)
        {
            return;
        }

        _isRunning = true;
        // The simple assembly style records assembly names without their full identity when
        // serializing.
        _formatter = new BinaryFormatter { AssemblyFormat = FormatterAssemblyStyle.Simple };

        if (_transporterName == null)
        {
            // A generated name makes the folder paths below unique to this run, so files from an
            // earlier run are replayed only when Name is set to the same value before Start.
            _transporterName = "Application.Transporter." + Guid.NewGuid();
        }

        // Both folders are created before the replay below, and their paths include the
        // transporter name.
        FolderSerialize = GetMessagingFolder("Messages");
        FolderAttachment = GetMessagingFolder("Attachments");

        // process the local messages
        foreach (var file in Directory.GetFiles(FolderSerialize))
        {
            try
            {
                // A replayed message already carries its SerializationFile, so TransportMessage
                // does not write it again, and same-thread messages are delivered during Start
                // itself.
                IMessage message = DeserializeMessage(file);
                TransportMessage(message);
            }
            catch (SerializationException ex)
            {
                //serialization exception indicates a corrupted file that should be deleted. 
                Logging.Log(LogContent.Error, "Unable to deserialize " + file + ". The file is corrupt. " + ex.Message,
                    ex.ToString());
                // Only a SerializationException deletes the file, and any other exception
                // propagates out of Start.
                File.Delete(file);
            }
        }
    }

    /// <summary>
    /// Stops the transporter to listen for requests.
    /// </summary>
    /// <param name="timeout">Timeout waiting for messages being processed.</param>
    public static void Stop(int timeout)
    {
        if (!_isRunning)
        {
            return;
        }

        _isRunning = false;
        // Clearing the name allows Name to be set again and makes the next Start use fresh folder
        // paths unless the same name is given.
        _transporterName = null;

        //Remove all endpoints
        Endpoint.Stop();

        //Terminate the connection listener
        _connectionListener?.Dispose();
        _connectionListener = null;

        // Only the attachment folder is deleted, and serialized messages stay on disk for a later
        // Start. Failures are ignored because the folder may already be gone.
        try
        {
            //Clean the attachment folder
            Directory.Delete(FolderAttachment, true);
        }
        catch { }

        //Clear the connection links
        _connectionEntries.DisposeObject();
    }

    /// <summary>
    /// Connects to a remote transporter
    /// </summary>
    /// <param name="server">Server name of the remote transporter</param>
    /// <param name="port">Port number of the remote transporter's listener</param>
    /// <returns>Client identification number</returns>
    public static string Connect(string server, int port) => Connection.Connect(server, port);

    /// <summary>
    /// Connects to a remote transporter
    /// </summary>
    /// <param name="server">Server name of the remote transporter</param>
    /// <param name="port">Port number of the remote transporter's listener</param>
    /// <param name="encryption">Encryption level of the communication</param>
    /// <param name="formatter">The type of formatter to be used in communication</param>
    /// <returns>Connection id</returns>
    public static string Connect(string server, int port, ConnectionEncryption encryption, ConnectionFormatter formatter) => Connection.Connect(server, port, encryption, formatter);

    /// <summary>
    /// Checks whether a remote transporter is currently connected
    /// </summary>
    /// <param name="transporterName">Name of the transporter to check</param>
    /// <returns>True if the remote transporter is connected</returns>
    public static bool IsConnected(string transporterName)
    {
        // True only when an entry exists for the name, ignoring case, and that entry reports
        // Connected.
        return transporterName != null && _connectionEntries.TryGetValue(transporterName, out var connState) &&
                connState != null && connState.Connected;
    }

    /// <summary>
    /// Listens for a remote transporter to connect.
    /// </summary>
    /// <param name="port">Port number of the remote transporter's listener</param>
    public static void Listen(int port)
    {
        //Create connection listener only once
        _connectionListener ??= new Connection(port);
    }

    /// <summary>
    /// Writes one file per message id into FolderSerialize, and FileMode.Create overwrites any file
    /// with the same id.
    /// </summary>
    private static void SerializeMessage(IMessage message)
    {
        if (message == null)
        {
            return;
        }

        // create a new file based on the message id
        string filePath = message.Head.MessageId + ".msg";
        filePath = FileUtil.JoinPath(FolderSerialize, filePath);

        // serialize the message object
        using (var stream = new FileStream(filePath, FileMode.Create))
        {
            // The path is stored before serializing so the saved copy carries its own file name,
            // which the replay in Start and MessageDelivered rely on.
            message.Head.SerializationFile = filePath;
            _formatter.Serialize(stream, message);
        }

        // Set after the file is written, and TransportMessage then replaces it with
        // QueuedByTransporter or Rejected.
        message.Head.Status = MessageStatus.Serialized;
    }

    private static IMessage DeserializeMessage(string filePath)
    {
        using (var stream = new FileStream(filePath, FileMode.Open))
        {
            // Unreadable content raises SerializationException, which Start treats as a corrupt
            // file.
            return (IMessage)_formatter.Deserialize(stream);
        }
    }

    private static string GetMessagingFolder(string type)
    {
        // For example, type Messages gives Messaging\Messages\ followed by the transporter name,
        // placed under TemporaryFolder, or under the application base directory when
        // TemporaryFolder is null.
        string absPath = "Messaging\\" + type + "\\" + _transporterName;
        string path = FileUtil.JoinPath(TemporaryFolder ?? AppDomain.CurrentDomain.BaseDirectory, absPath);

        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(path);

        if (!HasWriteAccessToFolder(path))
        {
            throw new Exception("Access denied to " + path);
        }

        return path;
    }

    private static bool HasWriteAccessToFolder(string folderPath)
    {
        try
        {
            // The check passes when the folder's access control list can be read, and an
            // UnauthorizedAccessException reports no access.
            DirectorySecurity fs = Directory.GetAccessControl(folderPath);
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
        catch (PlatformNotSupportedException)
        {
            // Mono on Unix has no ACLs; the folder was just created, so it is writable.
            return true;
        }
    }
} 
