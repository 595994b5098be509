/*
 * Drives one connection to a remote peer named by RemoteJid. It asks an IPCWriter to create,
 * reconnect, cancel or close a pipe called RemoteJid plus a suffix, linking LocalPort to a remote
 * port chosen by connection type. Pipe messages go to ProcessMessage, ICE states to ProcessState
 * and viewer output to ProcessViewer, and these call Connect, Reconnect or Build while updating
 * Status and a ConnectingWindow. _connectAttempt is checked against MaxReconnectionAttempts,
 * Cancel and Close clear _retryConnection, and _retryViewer decides whether a reconnect starts a
 * new VNC viewer or refocuses the old one. Callers must call ProcessMessage before attempts count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using TalroLin.IPC;
using System.Runtime.InteropServices;
using System.Timers;
using NLog;
using Application = System.Windows.Application;
using Timer = System.Timers.Timer;
using System.IO;

namespace TalroLin
{
    public class Pipe
    {
        private const int ConnectionTimeout = 30000; // In milliseconds
        private const int MaxReconnectionAttempts = 3;
        private readonly ConnectionType _connectionType;
        private readonly int _remotePort;
        private readonly IPCWriter _ipcWriter;
        public readonly string RemoteJid;
        private readonly bool _isBeta;

        /// <summary>
        /// Suffix added to RemoteJid to name the pipe for every IPCWriter call; beta pipes replace
        /// it in the constructor.
        /// </summary>
        private readonly string _ending = "@relay.example/pipe";
        /// <summary>
        /// The list GetPendingMessages returns is this live list, not a copy, so callers that
        /// change it change the pipe's queue. Close empties it.
        /// </summary>
        private List<string> pendingMessageList = new List<string>();
        private bool _retryConnection = true;
        /// <summary>
        /// When false, a VNC Reconnect brings the running viewer to the front instead of starting a
        /// new one.
        /// </summary>
        private bool _retryViewer = true;
        public int LocalPort;

        private Logger _log;
        private int _connectAttempt;
        private ConnectingWindow _connectingWindow;
        /// <summary>
        /// Viewer window handle parsed from a "viewerHandle" line. While it is still zero,
        /// FocusViewerWindow searches for the window by jid.
        /// </summary>
        private IntPtr _windowHandle = IntPtr.Zero;
        private Timer _connTimer;
        /// <summary>
        /// Set by the first Close so later Close calls do nothing.
        /// </summary>
        private bool _isClosing;
        public PipeStatus Status;

        public event EventHandler PipeRemoved;
        private void OnPipeRemoved(EventArgs e)
        {
            PipeRemoved?.Invoke(this, e);
        }

        public Pipe(IPCWriter ipcWriter, string remoteJid, int localPort, bool betaPipe, ConnectionType connType = ConnectionType.Vnc)
        {
            if (betaPipe)
            {
                _isBeta = true;
                _ending = "@relay.example/javapipe";
            }
            RemoteJid = remoteJid;
            
            string remoteName;
            // If the jid is not in the map, remoteName stays null and the connecting window is
            // given null.
            App.JidNameMap.TryGetValue(RemoteJid, out remoteName);

            // Dispatcher.Invoke creates and shows the window on the UI thread and waits for it, so
            // _connectingWindow is set before the constructor goes on.
            if (Application.Current.Dispatcher != null)
                Application.Current.Dispatcher.Invoke(delegate
                {
                    _connectingWindow = new ConnectingWindow(remoteName, remoteJid);
                    _connectingWindow.Show();
                });
           
            _log = NLog.LogManager.GetLogger("Pipe");
            
            _ipcWriter = ipcWriter;
            _connectionType = connType;

            LocalPort = localPort;
            Status = PipeStatus.Initializing;
            // The remote port the pipe forwards to depends on the connection type: VNC 5959, RDP
            // 3389, Reserved 55056, General 0. Any other enum value throws before the pipe can be
            // used.
            switch (_connectionType)
            {
                case ConnectionType.Vnc:
                    _remotePort = 5959;
                    break;
                case ConnectionType.Rdp:
                    _remotePort = 3389;
                    break;
                case ConnectionType.Reserved:
                    _remotePort = 55056;
                    break;
                case ConnectionType.General: //UDP
                    _remotePort = 0;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("_connectionType", _connectionType, null);
            }
        }

        public void Build()
        {
            // Asks the IPC side to set up the pipe linking LocalPort to _remotePort. It is called
            // again whenever ProcessMessage rebuilds the pipe.
            _ipcWriter.CreatePipe(RemoteJid + _ending, LocalPort, _remotePort);
        }

        public void AppendMessage(string pendingMessage)
        {
            pendingMessageList.Add(pendingMessage);
        }

        public void RemoveMessage(int index)
        {
            // Out-of-range indexes are ignored instead of throwing, so removing from an empty list
            // does nothing.
            if(index < 0 || index >= pendingMessageList.Count) return;
            pendingMessageList.RemoveAt(index);
        }

        public void ClearList()
        {
            pendingMessageList.Clear();
        }

        public List<string> GetPendingMessages()
        {
            return pendingMessageList;
        }

        public void SendFailed()
        {
            Status = PipeStatus.OfferSendFailed;
            _connectingWindow.UpdateStatus(PipeStatus.OfferSendFailed);
        }

        public void ProcessState(int state)
        {
            _log.Debug("iceState:" + state);
            // The raw integer from the IPC side is cast to IceConnectionState; only Connected and
            // Failed change anything.
            switch ((IceConnectionState)state)
            {
                case IceConnectionState.Checking:
                    break;
                case IceConnectionState.Connected:
                    Status = PipeStatus.Connected;
                    break;
                case IceConnectionState.Completed:
                    break;
                case IceConnectionState.Disconnected:
                    _log.Debug("iceState:" + state);
                    break;
                case IceConnectionState.Failed:
                    _log.Warn("iceState failed. reconnect");
                    // ICE restarts share the limit with other reconnects: after three attempts in
                    // total, or once retries are switched off or the status is Disconnected, a
                    // failure is only logged.
                    if (_retryConnection && _connectAttempt < MaxReconnectionAttempts && Status != PipeStatus.Disconnected)
                    {
                        // Clearing _retryViewer makes Reconnect refocus the viewer that is already
                        // running, since only the transport failed.
                        _retryViewer = false;
                        Reconnect();

                        // One-shot 60-second timer started for the ICE restart.
                        _connTimer = new Timer { AutoReset = false, Interval = 60000 };
                        _connTimer.Elapsed += IceRestartTimeout;
                        _connTimer.Start();
                        ((StandardInputWriter)_ipcWriter).ReconnectPipe(RemoteJid + _ending);
                        _log.Warn("reconnect sent");
                    }
                    break;
            }
        }

        public void ProcessMessage(string command)
        {
            switch (command)
            {
                case "online":
                    _log?.Debug("Setting pipe as online: " + RemoteJid);
                    // The first "online" (no attempts yet) starts the viewer through Connect.
                    // After a Disconnected status it reconnects, and a beta pipe starts a new
                    // viewer. Otherwise only the pipe is rebuilt.
                    if (_connectAttempt == 0)
                    {
                        Connect();
                    }
                    else if (Status == PipeStatus.Disconnected)
                    {
                        if (_isBeta)
                            _retryViewer = true;
                        Reconnect();
                    }
                    else Build();
                    break;

                case "offline":
                    _log?.Debug("Pipe has gone offline: " + RemoteJid);
                    break;

                case "removed":
                    _log?.Debug("Removing pipe: " + RemoteJid);

                    // The window is hidden in both cases; a rebuild shows it again through
                    // Reconnect.
                    _connectingWindow.HideWindow();

                    // With attempts below three and retries on, the pipe is rebuilt. Otherwise
                    // PipeRemoved is raised, for example after Close or Cancel has set
                    // _retryConnection to false.
                    if (_retryConnection && _connectAttempt < MaxReconnectionAttempts && Status != PipeStatus.Disconnected)
                    {
                        _log?.Debug("Rebuilding connection: " + RemoteJid);
                        Build();
                    }
                    else
                        OnPipeRemoved(EventArgs.Empty);
                    break;

                case "connected":
                    _log?.Debug("Pipe is connected: " + RemoteJid);
                    Status = PipeStatus.Connected;
                    break;
            }
        }

        //XMPP connection to peer created, begin building connection
        private void Connect()
        {
            // One-shot timer of ConnectionTimeout (30 s); its handler only logs the status at that
            // moment.
            _connTimer = new Timer { AutoReset = false, Interval = ConnectionTimeout };

            Status = PipeStatus.Connecting;
            // This makes _connectAttempt 1, so later "online" messages no longer go through
            // Connect.
            _connectAttempt++;

            _connTimer.Elapsed += PipeTimeoutEvent;
            _connTimer.Start();

            switch (_connectionType)
            {
                case ConnectionType.Vnc:
                    StartViewer(); break;
                case ConnectionType.Rdp:
                    StartRemoteDesktop(); break;
                default:
                    throw new ArgumentOutOfRangeException();
                // General and Reserved pipes start no local client; the default case placed above
                // throws for any other value.
                case ConnectionType.General:
                case ConnectionType.Reserved:
                    break;
            }
        }

        private void IceRestartTimeout(object sender, ElapsedEventArgs e)
        {
        }

        //Process the drop frame, can stay open or teardown connection and make a new one
        private void Reconnect()
        {
            // Every reconnect counts toward MaxReconnectionAttempts, so with the limit of 3 the
            // checks in ProcessState and ProcessMessage stop further retries once this reaches 3.
            Status = PipeStatus.Connecting;
            _connectAttempt++;
            _log.Debug("Connection attempt " + _connectAttempt);

            if (_isBeta)
                _connectingWindow.ReconnectionAttempt(_connectAttempt);
            else
                _connectingWindow.UpdateConnectionAttempt(_connectAttempt);

            _connectingWindow.ShowWindow();
            if (_isBeta)
                _connectingWindow.FocusWindow();
            
            switch (_connectionType)
            {
                case ConnectionType.Vnc:
                    if (_retryViewer)
                        StartViewer();
                    else
                    {
                        // If the existing viewer cannot be found, the connecting window is brought
                        // forward instead and nothing is started.
                        if (!FocusViewerWindow())
                        {
                            _connectingWindow.FocusWindow();
                            return;
                        }
                    }

                    break;
                case ConnectionType.Rdp:
                    StartRemoteDesktop(); break;
                default:
                    throw new ArgumentOutOfRangeException();
                case ConnectionType.General:
                case ConnectionType.Reserved:
                    break;
            }
        }

        private void StartViewer()
        {
            string jidName;
            App.JidNameMap.TryGetValue(RemoteJid, out jidName);

            var argument = "-optionsfile=connection.vnc ";

            if (jidName != null)
            {
                var encodedUser = AppHelper.EncodeParameterArgument(jidName);
                argument += "-computername=" + encodedUser + " -pipeName=" + RemoteJid + " 127.0.0.1::" + LocalPort;
            }
            else
                argument += "127.0.0.1::" + LocalPort + " -pipeName=" + RemoteJid;

            var viewerPath = AppDomain.CurrentDomain.BaseDirectory;
            String viewerFullPath = viewerPath + "lannofenviewer.exe";

            // If the viewer is not in the AppDomain base directory, the directory of the executing
            // assembly is tried instead. That second path is not checked, so Start throws if it is
            // missing there too.
            if (!File.Exists(viewerFullPath))
            {
                _log.Warn("Could not find file: " + viewerFullPath + " path does not exist. Trying using different directory.");
                var assemblyPath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath;
                viewerPath = Path.GetDirectoryName(assemblyPath) + Path.DirectorySeparatorChar;
                viewerFullPath = viewerPath + "lannofenviewer.exe";
            }

            var proc = new Process
            {
                EnableRaisingEvents = true,
                StartInfo =
                {
                    WorkingDirectory = viewerPath,
                    FileName = viewerFullPath,
                    UseShellExecute = false,
                    Arguments = argument
                }
            };

            _log.Debug("Starting NamedPipe: " + RemoteJid);

            // The named-pipe server, named by RemoteJid, is started before the viewer, which gets
            // the same name through -pipeName and sends its status lines back over it.
            var listener = new PipeServer();
            listener.MessageReceived += Connector_MessageReceived;
            listener.PipeStreamDisconnect += Connector_PipeStreamDisconnect;
            listener.Initialize(RemoteJid);
                
            _log.Debug(_connectAttempt == 1 ? "Starting LannoFen Viewer." : "Restarting LannoFen Viewer");
            proc.Start();
            
            _log.Debug("LannoFen Viewer Started.");
        }

        private void Connector_PipeStreamDisconnect(object sender, EventArgs e)
        {
            
        }

        private void Connector_MessageReceived(Object sender, MessageReceivedEventArgs e) {
            if (e.MessageData == null) return;

            // The sender is passed on so that replies such as the window handle go back over the
            // same PipeServer.
            ProcessViewer(e.MessageData, sender);
        }

        public void AnswerReceived()
        {
        }

        //Process vnc other output here
        private void ProcessViewer(string line, object sender)
        {
            // Checks run in this order and the first match returns, so "getWindowError" is caught
            // by the getWindow branch but leaves Status unchanged.
            _log.Debug("Processing viewer: " + line);
            if (line.Contains("Error in "))
            {
                _log.Debug("Error: " + line);
                return;
            }
            
            if (line.Contains("viewerWindow"))
            {
                if(line.Contains("onDisconnect"))
                    _log.Debug(line);

                return;
            }
            if (line.Contains("getWindow"))
            {
                var server = sender as PipeServer;
                if (server == null) return;
                var windowHandle = _connectingWindow.GetWindowHandle();
                // Sends the connecting window's handle back to the viewer as a decimal string.
                server.WriteToIPC(windowHandle.ToString());
                if (!line.Contains("getWindowError"))
                    Status = PipeStatus.Authenticating;

                return;
            }
            if (line.Contains("viewerHandle"))
            {
                Status = PipeStatus.Connected;
                // The second space-separated token is parsed as hex, so "viewerHandle 1A2B" stores
                // the handle 6699. A line with no second token throws IndexOutOfRangeException.
                var viewerHandle = Convert.ToInt32(line.Trim().Split(' ')[1], 16);
                _windowHandle = new IntPtr(viewerHandle);
                return;
            }

            if (line.Contains("onClose")) //Closed via user or on passcode incorrect
            {
                Close();
                return;
            }

            if (line.Contains("authStart")) //Called when after passcode is entered
            {
                Status = PipeStatus.Authenticating;
                return;
            }
            if (line.Contains("authClosed"))
            {
                _connectingWindow.HideWindow();
                return;
            }
            // Auth error lines fall through to the "close connection" check below unless a branch
            // returns.
            if (line.Contains("onAuthError"))
            {
                var authErrorCode = line.Trim().Split(' ')[1];
                if (authErrorCode == "3")
                {
                    _log?.Debug("Auth ERROR 3");
                    Close();
                    return;
                }
                if (authErrorCode == "1")
                {
                    _log?.Warn("Authentication error: Wrong passcode entered");
                    // After a wrong passcode, a reconnect refocuses the existing viewer for
                    // another try instead of starting a new one. Only beta pipes reconnect. Once
                    // three attempts are used, the pipe is closed and the "removed" handling
                    // raises PipeRemoved, because Close has already turned retries off.
                    _retryViewer = false;
                    if (_isBeta)
                    {
                        if (_connectAttempt >= MaxReconnectionAttempts)
                        {
                            Close();
                            ProcessMessage("removed");
                            return;
                        }
                        else
                            Reconnect();
                    }
                }
            }
            if (line.Contains("close connection"))
            {
                Close();
            }
        }
        
        private void StartRemoteDesktop()
        {
            var args = "/v:127.0.0.1:" + LocalPort;
            var proc = new Process
            {
                EnableRaisingEvents = true,
                StartInfo =
                {
                    FileName = "mstsc.exe",
                    UseShellExecute = false,
                    Arguments = args
                }
            };

            _log?.Debug("Starting RemoteDesktop Viewer.");
           
            proc.Start();

            _log?.Debug("RemoteDesktop Viewer Started.");
        }

        public void Cancel()
        {
            // Turning retries off first means the "removed" message that follows raises
            // PipeRemoved instead of rebuilding.
            _retryConnection = false;
            _ipcWriter.CancelPipe(RemoteJid + _ending);
        }

        public bool HungViewer()
        {
            // A viewer counts as hung unless it is still connecting, or is authenticating and its
            // passcode window can be brought to the front. A hung viewer's pipe is cancelled and
            // true is returned, and a Connected pipe is always reported as hung.
            if (Status == PipeStatus.Authenticating)
            {
                if (VncWindowHelper.BringAuthToFrontBySearch()) return false;
            }
            else if (Status == PipeStatus.Connecting)
                return false;

            Cancel();
            return true;
        }

        private void Close()
        {
            if (_isClosing) return;

            _retryConnection = false;
            _isClosing = true;
            // Pending messages are dropped before the IPC side is told to close the pipe.
            ClearList();
            _ipcWriter.ClosePipe(RemoteJid + _ending);
        }

        public bool FocusViewerWindow()
        {
            // The stored handle is used once a viewerHandle line has set it; before that the
            // viewer window is searched for by jid.
            var res = _windowHandle == IntPtr.Zero ? VncWindowHelper.BringViewerToFrontByJid(RemoteJid) : VncWindowHelper.BringWindowToFront(_windowHandle);

            if (res) 
                _connectingWindow.FocusWindow();
            return res;
        }

        private void PipeTimeoutEvent(object sender, ElapsedEventArgs e)
        {
            _log.Debug("Timeout event fired but status is " + Status);
        }
    }
}
