/*
 * A minimal HTTP server over HttpListener that answers every request with the string returned by
 * one responder function. The constructor checks that the first prefix's port is free, registers
 * all prefixes and starts listening. Run then accepts requests on a pool thread and hands each one
 * to its own work item, which writes the response as UTF-8. Stop clears the running flag and
 * closes the listener; after that Run throws because the listener is gone, so an instance serves
 * one start-stop cycle.
 */
using System;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using AbLog.Commons.Interfaces;

namespace Talteto.Streaming.Commons.Listener
{
    public class WebServer
    {
        private HttpListener _listener;
        private readonly Func<HttpListenerRequest, string> _responderMethod;
        private readonly IAbLog _log;
        private bool _isRunning;
        /// <summary>
        /// Guards _isRunning and the shutdown in Stop, since the flag is read from the accept
        /// thread.
        /// </summary>
        private readonly object _lockObject = new object();
       
        public WebServer(string[] prefixes, Func<HttpListenerRequest, string> method, IAbLog log)
        {
            _log = log;

            _responderMethod = method ?? throw new ArgumentNullException("method");
            if (!HttpListener.IsSupported)
                throw new NotSupportedException("Needs Windows XP SP2, Server 2003 or later.");
            if (prefixes == null || prefixes.Length == 0)
                throw new ArgumentException("At least one prefix is required.", "prefixes");

            // Only the first prefix is probed for a conflicting listener, and this happens before
            // any prefix is registered.
            CheckPortAvailability(prefixes[0]);

            _listener = new HttpListener();
            foreach (var s in prefixes)
            {
                _listener.Prefixes.Add(s);
            }

            // Listening starts here, so requests can queue in the listener before Run begins
            // accepting them.
            _listener.Start();
        }
        public WebServer(Func<HttpListenerRequest, string> method, IAbLog log, params string[] prefixes) : this(prefixes, method, log)
        {
        }

        public void Run()
        {
            if (_listener == null || !_listener.IsListening)
                throw new InvalidOperationException("Listener is not initialized or not started.");

            lock (_lockObject)
            {
                _isRunning = true;
            }

            // The accept loop runs on a pool thread, so Run returns immediately.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                _log?.Info("Webserver running...");
                try
                {
                    while (IsRunning() && _listener.IsListening)
                    {
                        // GetContext blocks until a request arrives; stopping the listener
                        // interrupts it with an HttpListenerException.
                        var context = _listener.GetContext();
                        
                        // Each request is handled on its own work item, so a slow responder does
                        // not block accepting the next one.
                        ThreadPool.QueueUserWorkItem(QueueCall, context);
                    }
                }
                catch (HttpListenerException ex) when (ex.ErrorCode == 995 || ex.ErrorCode == 0x80004005)
                {
                    // Code 995, the Win32 operation-aborted error, and 0x80004005 are treated as
                    // the result of Stop closing the listener and logged as a normal shutdown.
                    _log?.Info("Listener stopped (expected during shutdown).");
                }
                catch (Exception ex)
                {
                    _log?.Error($"Error while executing listener.", ex);
                }
            });
        }

        public void Stop()
        {
            lock (_lockObject)
            {
                _isRunning = false;
                try
                {
                    _log?.Info("Stopping listener...");
                    _listener?.Stop();
                    _listener?.Close();
                }
                catch (ObjectDisposedException ex)
                {
                    _log?.Error("Listener already disposed.", ex);
                }
                finally
                {
                    _listener = null;
                }
            }
        }

        private void QueueCall(object state)
        {
            var context = state as HttpListenerContext;
            if (context == null) return;

            try
            {
                // A null response is sent as an empty body. ContentLength64 is set before writing,
                // so the body is sent with a fixed length.
                var responseString = _responderMethod(context.Request) ?? string.Empty;
                var buffer = Encoding.UTF8.GetBytes(responseString);
                context.Response.ContentLength64 = buffer.Length;
                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
            }
            catch (Exception ex)
            {
                _log?.Error("Response could not be handled.", ex);
            }
            finally
            {
                try
                {
                    // Closing the output stream completes the response; it runs on failure too, so
                    // the client is not left waiting.
                    context?.Response?.OutputStream?.Close();
                }
                catch(Exception ex)
                {
                    _log?.Info("Webserver Stream could not be closed (Context already disposed).", ex);
                }
            }
        }

        private void CheckPortAvailability(string prefix)
        {
            try
            {
                _log?.Info("Check for port conflicts...");
                var uri = new Uri(prefix);
                var host = uri.Host;
                var port = uri.Port;

                using (var tcpClient = new TcpClient())
                {
                    var result = tcpClient.BeginConnect(host, port, null, null);
                    // A connect attempt that does not finish within 500 ms also counts as a free
                    // port, because only a completed connection counts as in use.
                    var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(500)) && tcpClient.Connected;
                    tcpClient.Close();

                    // If the connect attempt succeeds within 500 ms, the port is reported as
                    // already in use (a refused attempt also ends, but leaves it unconnected).
                    if (success)
                    {
                        throw new HttpListenerException(Marshal.GetLastWin32Error(), $"Port for Browser Plugin Communication is already in use: Host '{host}' | Port '{port}'");
                    }
                }
                _log?.Info($"Port '{port}' can be used, continue initialization.");
            }
            catch (Exception ex)
            {
                _log?.Error($"Error while check for open port ({prefix}).", ex);
                // The error, including the in-use exception thrown above, is logged and rethrown,
                // so the constructor fails and no listener is created.
                throw;
            }
        }
        
        private bool IsRunning()
        {
            lock (_lockObject)
            {
                return _isRunning;
            }
        }
    }
}
