/*
 * Registers a named mailbox with Transport, subscribes it to channels and exchanges IMessage
 * objects through it. A request that needs a reply parks a StateMessage under the request's
 * MessageId in m_responseState and blocks on its event. When ReceiveMessage later gets a Response
 * with the same MessageId, it stores the reply and sets the event, which wakes the sender. Other
 * incoming messages go to OnReceiveMessage on a pool thread, bounded by the header's Timeout.
 * Every received message is reported to Transport.MessageDelivered once handled.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Evvilix.Sys.Lib.Log;

namespace Evvilix.Sys.Lib.Messaging
{
    public class Endpoint : IEndpoint, IDisposable
    {
        private bool _disposed;
        private int _totalMessages;

        public string Name => Address.Endpoint;

        public Address Address { get; private set; }
        public int TotalMessages => _totalMessages;
        public int PeakMessages { get; private set; }
        public static void Stop()
        {
        }
        public event MessageEventHandler OnReceiveMessage;
        /// <summary>
        /// Rendezvous between a blocked sender and the thread that delivers its reply:
        /// ReceiveMessage fills in Response and the event wakes the sender.
        /// </summary>
        private class StateMessage: IDisposable
        {
            private readonly ManualResetEvent _event;
            private bool _disposed;

            public IMessage Request { get; private set; }
            public IMessage Response { get; set; }

            public StateMessage(IMessage request)
            {
                _event = new ManualResetEvent(false);
                Request = request;
            }
            /// <summary>
            /// Returns when signalled or after timeoutMilliseconds; -1 waits without limit, and a
            /// disposed state returns at once.
            /// </summary>
            public void WaitForSignal(int timeoutMilliseconds)
            {
                if (!_disposed)
                    _event.WaitOne(timeoutMilliseconds, false);
            }
            public void Signal()
            {
                if (!_disposed)
                    _event.Set();
            }

            #region IDisposable Members

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion

            ~StateMessage()
            {
                Dispose(false);
            }
            /// <summary>
            /// Both the using block and the finally in SendMessage call Dispose; the flag makes the
            /// second call a no-op.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        _event.Close();
                    }
                    _disposed = true;
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                Transport.RemoveEndPoint(Name);                
            }
            _disposed = true;
        }
        ~Endpoint()
        {
            Dispose(false);
        }
        /// <summary>
        /// Pending replies keyed by request MessageId; an entry lives only for the span of one
        /// blocking SendMessage call.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, StateMessage> m_responseState = new ConcurrentDictionary<Guid, StateMessage>();

        public Endpoint(string name, params string[] channelNames)
        {
            Address = new Address(name);
            Transport.AddEndpoint(this);
            SubscribeToChannel(channelNames);
        }

        public void SubscribeToChannel(params string[] channelNames)
        {
            if (_disposed)
                throw new MessagingException("The endpoint have been disposed!");
            if (channelNames != null)
            {
                foreach (var channel in channelNames)
                    Transport.AddEndpointToChannel(channel, Address.Endpoint);
            }
        }
        public void SendMessage(IMessage message)
        {
            SendMessage(message, null);
        }
        /// <summary>
        /// Returns null when the endpoint is disposed, the message is null, the type needs no
        /// reply, the MessageId is already pending, or no reply arrives within Head.Timeout
        /// milliseconds. A non-null timeout overwrites Head.Timeout before dispatch.
        /// </summary>
        public IMessage SendMessage(IMessage message, int? timeout)
        {
            if (!_disposed && message != null)
            {
                if (timeout.HasValue)
                    message.Head.Timeout = timeout.Value;
                // OneWay and Response messages are fire-and-forget: they are marked Sent after
                // hand-off, and the call returns null without waiting.
                IMessage response;
                // dispatch the message
                if (message.Head.Type == MessageType.OneWay || message.Head.Type == MessageType.Response)
                {
                    // no response needed
                    Transport.TransportMessage(message);
                    message.Head.Status = MessageStatus.Sent;
                    Thread.Sleep(0);
                    return null;
                }

                // response needed

                using (var state = new StateMessage(message))
                {
                    var request = state.Request;
                    if (request != null)
                    {
                        try
                        {
                            // The entry is registered before TransportMessage, so a reply
                            // delivered on another thread before the wait starts still finds it;
                            // the ManualResetEvent stays set, so WaitForSignal then returns at
                            // once. A second send with a MessageId that is still pending is marked
                            // Rejected.
                            if (!m_responseState.TryAdd(request.Head.MessageId, state))
                            {
                                message.Head.Status = MessageStatus.Rejected;
                                return null;
                            }

                            Transport.TransportMessage(request);
                            request.Head.Status = MessageStatus.Sent;
                            // With the default Timeout of 240000 ms the caller blocks up to four
                            // minutes; if the wait ends without a reply, Response stays null.
                            state.WaitForSignal(message.Head.Timeout);
                            if (state.Response != null)
                                state.Response.Head.Status = MessageStatus.Processed;
                        }
                        finally
                        {
                            StateMessage stateMessage;
                            // Once the entry is removed, a reply that arrives late finds no state
                            // in ReceiveMessage and is dropped.
                            m_responseState.TryRemove(request.Head.MessageId, out stateMessage);
                            state.Dispose();
                        }

                    }
                    response = state.Response;
                }
                return response;
            }
            return null;
        }
        /// <summary>
        /// Counts the message in TotalMessages, then routes it: a Response completes a pending
        /// SendMessage, and anything else runs the handlers. Exceptions, handler ones included, are
        /// logged as warnings, not thrown.
        /// </summary>
        public void ReceiveMessage(IMessage message)
        {
            if (!_disposed && message != null)
            {
                try
                {
                    Interlocked.Increment(ref _totalMessages);
                    if (_totalMessages > PeakMessages)
                        PeakMessages = _totalMessages;
                    message.Head.Status = MessageStatus.QueuedByEndpoint;
                    // response or request
                    if (message.Head.Type == MessageType.Response)
                    {
                        StateMessage state;
                        // A Response with no matching pending request is ignored and keeps status
                        // QueuedByEndpoint.
                        if (m_responseState.TryGetValue(message.Head.MessageId, out state))
                        {
                            // signal to waiting sender
                            state.Response = message;
                            state.Signal();
                        }
                    }
                    else
                    {
                        // execute in a sperate thread
                        if (OnReceiveMessage != null)
                        {
                            // The handler's thread is recorded under syncRoot while it runs and
                            // cleared afterwards, so the timeout path aborts only a handler still
                            // in progress and never a pool thread already reused.
                            Thread messageProcessingThread = null;
                            var syncRoot = new object();
                            Action processAction = () =>
                                {
                                    lock (syncRoot)
                                        messageProcessingThread = Thread.CurrentThread;
                                    Exception error = null;
                                    try
                                    {
                                        OnReceiveMessage(message);
                                    }
                                    catch (Exception e)
                                    {
                                        error = e;
                                    }
                                    lock (syncRoot)
                                        messageProcessingThread = null;
                                    if (error != null)
                                        ExceptionDispatchInfo.Capture(error).Throw();
                                };

                            var asyncResult = processAction.BeginInvoke(null, null);

                            // A negative Timeout waits for the handler without limit; otherwise
                            // the wait is capped at Timeout milliseconds. A handler exception,
                            // captured with its stack, is rethrown by EndInvoke, so Processed is
                            // not set.
                            if (message.Head.Timeout < 0 || asyncResult.IsCompleted ||
                                (asyncResult.AsyncWaitHandle.WaitOne(message.Head.Timeout, false) &&
                                 asyncResult.IsCompleted))
                            {
                                processAction.EndInvoke(asyncResult);
                                message.Head.Status = MessageStatus.Processed;
                            }
                            else
                            {
                                // With Timeout 5000 the log reads "Timeout (5s) reached for
                                // message sent to Orders.Save." before the running handler thread
                                // is aborted. The status becomes Timeout even if the handler
                                // finished between the wait and the lock.
                                lock (syncRoot)
                                {
                                    if (messageProcessingThread != null)
                                    {
                                        Logging.Log(LogContent.Error,
                                                    string.Format("Timeout ({0}s) reached for message sent to {1}.{2}.",
                                                                  message.Head.Timeout/1000.0,
                                                                  message.Head.Address.Endpoint, message.Head.Method));
                                        messageProcessingThread.Abort();
                                    }
                                }
                                message.Head.Status = MessageStatus.Timeout;
                            }
                        }
                    }

                }
                catch (Exception exception)
                {
                    Logging.Log(LogContent.Warning, "Exception occurred in ReceiveMessage()", exception);
                }
                finally
                {
                    Transport.MessageDelivered(message);
                    Interlocked.Decrement(ref _totalMessages);                  
                }
            }
        }        
    }
}
