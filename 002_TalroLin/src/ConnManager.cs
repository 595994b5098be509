/*
 * Joins the parts of the join flow. StartPipeClient signs in to signalling and starts the
 * connection helper, lannofenpipe.exe beside this program, whose standard input is the writer that
 * every Pipe writes its commands to. The helper answers with one JSON object a line,
 * {"type": <MessageType>, "jid": "<full jid>", "data": …}, which is handed on to the pipe of that
 * jid or to signalling. An answer that comes in over signalling goes to the helper as the same kind
 * of line. When the last pipe is removed the program shuts down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using TalroLin.IPC;
using TalroLin.Signalling;
using MessageEventArgs = XMPPEngineer.Im.MessageEventArgs;

namespace TalroLin
{
    public class ConnManager
    {
        private const string HelperName = "lannofenpipe.exe";

        /// <summary>
        /// The pipes by jid; static, as ConnectingWindow cancels through CancelPipe.
        /// </summary>
        private static readonly Dictionary<string, Pipe> Pipes = new Dictionary<string, Pipe>();

        private readonly Logger _log = LogManager.GetLogger("ConnManager");
        private Process _helper;
        private StandardInputWriter _writer;
        private XmppSignalling _signalling;

        public void StartPipeClient(string authKey, string hostForHash, bool beta)
        {
            _signalling = new XmppSignalling(hostForHash, authKey);
            _signalling.Message += Signalling_Message;
            if (!_signalling.Connect()) _log.Warn("Signalling is not connected; sending will try again.");

            _helper = new Process
            {
                StartInfo =
                {
                    FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HelperName),
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                }
            };
            _helper.OutputDataReceived += Helper_OutputDataReceived;
            _helper.Start();
            _helper.BeginOutputReadLine();
            _writer = new StandardInputWriter(_helper.StandardInput);

            InitializePipe(App.FirstJid, beta);
        }

        /// <summary>
        /// Focuses the viewer of a jid that already has a working pipe; otherwise builds a new pipe.
        /// </summary>
        public void InitializePipe(string jid, bool beta)
        {
            Pipe pipe;
            lock (Pipes)
            {
                Pipes.TryGetValue(jid, out pipe);
            }
            if (pipe != null && !pipe.HungViewer())
            {
                pipe.FocusViewerWindow();
                return;
            }
            pipe = new Pipe(_writer, jid, 0, beta);
            lock (Pipes)
            {
                Pipes[jid] = pipe;
            }
            pipe.PipeRemoved += Pipe_PipeRemoved;
            pipe.Build();
        }

        public static void CancelPipe(string jid)
        {
            Pipe pipe;
            lock (Pipes)
            {
                if (jid == null || !Pipes.TryGetValue(jid, out pipe)) return;
            }
            pipe.Cancel();
        }

        public void StopPipeClient()
        {
            _writer?.Quit();
            _writer?.CloseChannel();
            _signalling?.Close();
        }

        /// <summary>
        /// The pipe of a full jid such as node@domain/resource; pipes are kept by node.
        /// </summary>
        private static Pipe FindPipe(string fullJid)
        {
            lock (Pipes)
            {
                Pipes.TryGetValue(fullJid.Split('@')[0], out var pipe);
                return pipe;
            }
        }

        private void Helper_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.Data)) return;
            try
            {
                var message = JObject.Parse(e.Data);
                var fullJid = (string)message["jid"];
                var pipe = FindPipe(fullJid);
                if (pipe == null)
                {
                    _log.Debug("No pipe for helper message: " + e.Data);
                    return;
                }
                switch ((MessageType)(int)message["type"])
                {
                    case MessageType.Signalling:
                        _signalling.SendOffer(fullJid, message["data"].ToString(), pipe);
                        break;
                    case MessageType.PortBound:
                        pipe.LocalPort = (int)message["data"];
                        pipe.ProcessMessage("online");
                        break;
                    case MessageType.IceState:
                        var state = (int)message["data"];
                        pipe.ProcessState(state);
                        if ((IceConnectionState)state == IceConnectionState.Connected) pipe.ProcessMessage("connected");
                        break;
                    case MessageType.ClosedPipe:
                        pipe.ProcessMessage("removed");
                        break;
                    case MessageType.ForwarderClosed:
                        pipe.Status = PipeStatus.Disconnected;
                        pipe.ProcessMessage("offline");
                        break;
                }
            }
            catch (Exception ex)
            {
                _log.Warn(ex, "Could not handle helper message: " + e.Data);
            }
        }

        /// <summary>
        /// Hands a jsox/sdp answer from a pipe's jid on to the helper.
        /// </summary>
        private void Signalling_Message(object sender, MessageEventArgs e)
        {
            var from = e.Message.From?.ToString();
            var sdp = e.Message.Data["jsox", "urn:xmpp:jsox:0"]?.GetElementsByTagName("sdp");
            if (from == null || sdp == null || sdp.Count == 0) return;
            var pipe = FindPipe(from);
            if (pipe == null) return;
            var answer = new JObject
            {
                ["type"] = (int)MessageType.Signalling,
                ["jid"] = from,
                ["data"] = sdp[0].InnerText
            };
            _writer.WriteToIPC(answer.ToString(Formatting.None));
            pipe.AnswerReceived();
        }

        private static void Pipe_PipeRemoved(object sender, EventArgs e)
        {
            var pipe = (Pipe)sender;
            bool last;
            lock (Pipes)
            {
                // A hung pipe may already have been replaced by a new one for the same jid.
                if (Pipes.TryGetValue(pipe.RemoteJid, out var kept) && kept == pipe) Pipes.Remove(pipe.RemoteJid);
                last = Pipes.Count == 0;
            }
            if (last) Application.Current.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
        }
    }
}
