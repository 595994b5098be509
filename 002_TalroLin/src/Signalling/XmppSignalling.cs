/*
 * Sends and receives XMPP signalling messages for pipes. Connect tries two ports in parallel; the
 * first client to connect becomes the shared client, and its port is kept for later reconnects.
 * Incoming messages are then forwarded through the Message event. SendOffer sends a message and
 * stores it in the pipe's pending list, then resends pending messages on a timer until the pipe
 * makes progress or the attempt limit is reached, at which point it reports failure. Each send
 * reconnects first if the client has dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;
using NLog;
using Debug = System.Diagnostics.Debug;
using ErrorEventArgs = XMPPEngineer.Im.ErrorEventArgs;
using Jid = XMPPEngineer.Jid;
using Message = XMPPEngineer.Im.Message;
using MessageEventArgs = XMPPEngineer.Im.MessageEventArgs;
using Timer = System.Timers.Timer;
using XmppClient = XMPPEngineer.Client.XmppClient;

namespace TalroLin.Signalling
{
    public class XmppSignalling
    {
        private const string KServer = "xmpp2.chathub.example";

        private const int KPortDefault = 5222;
        private const int KPortBackup = 80;

        /// <summary>
        /// Counts the first send, so at most two resends follow it.
        /// </summary>
        private const int MaxSendAttempts = 3;
        /// <summary>
        /// Resend interval in milliseconds, used as the timer Interval.
        /// </summary>
        private const int KSessionTimeout = 10000;
        private const string KHostname = "chathub.example";
        private string username_;
        private string password_;
        public event EventHandler<MessageEventArgs> Message;

        /// <summary>
        /// Port of the client that last won the connect race; Reconnect reuses it.
        /// </summary>
        private int _kPort = KPortDefault;

        private NLog.Logger _log = LogManager.GetLogger("Signal");

        private XmppClient _client;
        /// <summary>
        /// Serialises the CreateClient tasks so that only one of them can replace _client.
        /// </summary>
        private readonly object _clientLock = new object();

        public XmppSignalling(string username, string password)
        {
            username_ = username;
            password_ = password;

            // Backup connect procedure, also used for launching notifier tool
            _client = new XmppClient(KHostname, username, password, KServer,
                XmppClient.AvailableExtensions.Tls | XmppClient.AvailableExtensions.Ipv6 | XmppClient.AvailableExtensions.Roster,
                _kPort, true)
            {
                Protocols = SslProtocols.Tls12,
                DebugStanzas = true
            };
            // The constructor does not connect this first client, so _client.Connected stays false
            // until Connect swaps in a connected client.
            _client.Error += _client_Error;
        }


        /// <summary>
        /// Does nothing while connected. Otherwise it detaches the handlers from the old client,
        /// disposes it, and connects a fresh client on the remembered port. Exceptions from Connect
        /// reach the caller.
        /// </summary>
        private void Reconnect()
        {
            if (_client.Connected)
            {
                return;
            }

            _client.Message -= _client_Message;
            _client.Error -= _client_Error;
            try
            {
                _client.Close();
                _client.Dispose();
            }
            catch (Exception e)
            {
                _log.Warn(e, "Exception during reconnection while closing existing client");
            }
            _client = new XmppClient(KHostname, username_, password_, KServer,
                XmppClient.AvailableExtensions.Ipv6 | XmppClient.AvailableExtensions.Roster, _kPort, true)
            {
                Protocols = SslProtocols.Tls12,
                DebugStanzas = true
            };
            _client.Message += _client_Message;
            _client.Error += _client_Error;
            _client.Connect();
            _client.SetStatus(new XMPPEngineer.Im.Status(XMPPEngineer.Im.Availability.Online, null, 10));
        }

        private void _client_Message(object sender, MessageEventArgs e)
        {
            Message?.Invoke(this, e);
        }

        private void _client_Error(object sender, ErrorEventArgs e)
        {
            _log.Warn(e.Exception, "Error from XMPPClient: ");
        }

		public bool Connect()
		{
            // Both attempts run at once. CreateClient catches its own errors, so each task
            // finishes normally whether or not it connected.
            var tasks = new List<Task>();

            try
            {
                var backupTask = Task.Factory.StartNew(() => CreateClient(KPortBackup));
                tasks.Add(backupTask);

            }
            catch (Exception e)
            {
                _log.Warn("Adding backupTask to list failed: " + e.Message);
            }

            try
            {
                var defaultPortTask = Task.Factory.StartNew(() => CreateClient(KPortDefault));
                tasks.Add(defaultPortTask);
            }
            catch (Exception e)
            {
                _log.Warn("Adding defaultPortTask to list failed: " + e.Message);
            }

            // Returns when either attempt finishes, whether it succeeded or not, hence the
            // Connected check below.
            Task.WaitAny(tasks.ToArray());

            if (!_client.Connected)
            {
                _log.Info("First client failed. Waiting on all clients.");
                // Example: port 80 fails quickly while 5222 is still connecting. Waiting for both
                // lets the slower attempt still win.
                Task.WaitAll(tasks.ToArray());

                if (!_client.Connected)
                {
                    _log.Error("Failed to create any client.");
                    return false;
                }
            }

            // Handlers are attached only after the race, so they go only to the winning client.
            _client.Message += _client_Message;
            _client.Error += _client_Error;
            _client.DebugStanzas = true;
            _log.Info("Connected client sucessfully.");
            _client.SetStatus(new XMPPEngineer.Im.Status(XMPPEngineer.Im.Availability.Online, null, 10));
            return true;
		}

        private void CreateClient(int port)
        {
            XmppClient client = null;
            try
            {
                client = new XmppClient(KHostname, username_, password_, KServer,
                    XmppClient.AvailableExtensions.Ipv6 | XmppClient.AvailableExtensions.Roster, port, true)
                {
                    Protocols = SslProtocols.Tls12,
                    DebugStanzas = true
                };
                client.Connect();

                // The check and the swap happen under the lock. The first attempt to connect
                // replaces _client; a later one finds _client connected and closes its own client.
                lock (_clientLock)
                {
                    if (_client.Connected)
                    {
                        client.Close();
                        client.Dispose();
                    }
                    else
                    {
                       _kPort = port;
                       _client = client;
                    }
                }
            }
            catch (Exception e)
            {
                // A client that failed to connect is disposed and the failure is logged; _client
                // stays unchanged.
                client?.Dispose();
                _log.Warn("Could not connect to Signalling server over port " + port + ": " + e.Message);
            }
        }

		/// <summary>
		/// Example: the first send happens at time 0. At 10 s the attempt count becomes 2 and
		/// pending messages are resent; at 20 s it becomes 3. At 30 s the limit is reached and
		/// SendFailed is called. Each tick stops early if nothing is pending or the pipe is
		/// Connected or Authenticating.
		/// </summary>
		public void SendOffer(string destination, string messageBody, Pipe pipe)
		{
			var sendAttempt = 1;
			SendJsoxMessage(destination, messageBody, pipe);

			var backOffTimer = new Timer
			{
				AutoReset = false,
				Interval = KSessionTimeout,
				Enabled = true
			};

			// The timer is one-shot and is restarted by hand only after a resend, so ticks never
			// overlap and stop for good on any early return.
			backOffTimer.Elapsed += delegate(object sender, ElapsedEventArgs e)
			{
				var messages = pipe.GetPendingMessages();
				//no messages
				if (messages.Count == 0)
				{
					return;
				}

				//messages, but now connectingpipestatus
				try
				{
					PipeStatus ps = pipe.Status;
					if (ps == PipeStatus.Connected || ps == PipeStatus.Authenticating)
					{
						pipe.ClearList();
						return;
					}

					_log.Info("Resending Signalling messages because PipeStatus was: " + ps);
				}
				catch (Exception exp)
				{
					// Only logged; the handler still goes on to resend.
					_log.Warn(exp, "An error occured during clearing of pipe list. Possibly disposed");
				}

				//send again, as Signalling package may have failed
				if (sendAttempt < MaxSendAttempts)
				{
					sendAttempt++;
					foreach (string m in messages)
					{
						// Passing resending as true keeps these messages from being appended to
						// the pending list a second time.
						SendJsoxMessage(destination, m, pipe, true);
					}
					((Timer) sender).Start();
				}
				else
				{
					pipe.SendFailed();
				}
			};
		}

		/// <summary>
		/// Wraps the body as the text of an sdp element inside a jsox element in its own namespace,
		/// carried in a normal XMPP message.
		/// </summary>
		public void SendJsoxMessage(string destination, string messageBody, Pipe pipe, bool resending = false)
		{
			if (!resending)
			{
				// Recorded before sending, so a later timer tick can resend the message even if
				// this send fails.
				pipe.AppendMessage(messageBody);
			}

            Message msg = new Message(new Jid(destination), null, null, null, null, XMPPEngineer.Im.MessageType.Normal, null);
            var doc = msg.Data.OwnerDocument;
            if (doc == null)
            {
                // Returns without sending when there is no owner document; the body is already in
                // the pending list.
                return;
            }

            XmlElement sdp = doc.CreateElement("sdp");
            sdp.InnerText = messageBody;
            XmlElement jsox = doc.CreateElement("jsox", "urn:xmpp:jsox:0");
            jsox.AppendChild(sdp);
            msg.Data.AppendChild(jsox);

            if (!_client.Connected)
			{
				try
				{
					// A failed reconnect marks the pipe's send as failed instead of throwing.
					Reconnect();
				}
				catch (Exception)
				{
					pipe.SendFailed();
					return;
				}
			}

			_client.SendMessage(msg);
		}

		public void Close()
		{
			// Closes only the current client; its handlers stay attached.
			_client.Close();
		}
    }
}
