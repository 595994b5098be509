/*
 * Loopback TCP server that broadcasts text commands to every connected client and raises
 * MessageReceived for each line a client sends. Listen binds a port, starting at 5950 and counting
 * down until one is free, then starts a thread that accepts clients. Each client gets its own
 * reader thread and a writer kept in a shared list. BroadcastWrite sends each message to every
 * listed writer under a lock and drops any writer that fails. CloseChannel stops the listener,
 * which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NLog;

namespace TalroLin.IPC
{
    public class SocketServer : IPCWriter
    {
        private const int KConstPort = 5950;
        /// <summary>
        /// Set once a listener starts; Listen keeps retrying until it is true.
        /// </summary>
        private bool _bound;

        private readonly Logger _log;

        private bool _running;

        private TcpListener _server;
        /// <summary>
        /// Holds one writer per connected client. Reader threads add and remove entries while
        /// broadcasts iterate over the list, so every access locks the list itself.
        /// </summary>
        private readonly List<StreamWriter> _writerlist = new List<StreamWriter>();

        public SocketServer()
        {
            _server = new TcpListener(IPAddress.Loopback, KConstPort);
            _log = LogManager.GetLogger("SocketServer");
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        private void OnMessageReceived(MessageReceivedEventArgs e)
        {
            MessageReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Returns the port actually bound. Example: if 5950 is taken, the SocketException moves to
        /// 5949, and a successful Start there returns 5949.
        /// </summary>
        public int Listen()
        {
            int port = KConstPort;
            while (!_bound)
            {
                try
                {
                    _server.Start();
                    _bound = true;
                }
                catch (SocketException e)
                {
                    port--;
                    _server = new TcpListener(IPAddress.Loopback, port);
                    _log.Debug("SocketException: " + e.Message);
                }
            }


            _running = true;

            // A foreground thread, so it keeps the process alive until the accept loop ends.
            var t = new Thread(LoopClients);
            t.Start();
            return port;
        }

        private void LoopClients()
        {
            try
            {
                while (_running)
                {
                    // Blocks until a client connects. Stop from CloseChannel makes this throw, and
                    // the catch then ends the loop.
                    TcpClient newClient = _server.AcceptTcpClient();


                    //second thread takes over client communication
                    var t = new Thread(HandleClient);

                    t.Start(newClient);
                }
            }
            catch (Exception e)
            {
                _running = false;
                _server.Stop();
            }
        }

        private void HandleClient(object obj)
        {
            var client = (TcpClient) obj;

            // Both directions use ASCII. The writer is listed before reading starts, so broadcasts
            // reach the new client at once.
            var sWriter = new StreamWriter(client.GetStream(), Encoding.ASCII);
            lock (_writerlist) _writerlist.Add(sWriter);

            var sReader = new StreamReader(client.GetStream(), Encoding.ASCII);
            var mrea = new MessageReceivedEventArgs();

            try
            {
                while (true)
                {
                    // Null means the client closed its side, which ends the loop.
                    string line = sReader.ReadLine();
                    if (line != null)
                    {
                        _log.Debug("Line: " + line);
                        mrea.MessageData = line;
                        OnMessageReceived(mrea);
                    }
                    else
                    {
                        break;
                    }
                }
            }


            catch (Exception e)
            {
                _log.Debug("Exception when reading lines" + e.Message);
            }
            finally
            {
                // Removed under the lock, so a concurrent broadcast does not write to it once the
                // client is closed.
                lock (_writerlist) _writerlist.Remove(sWriter);
                client.Close();
            }
        }

        public void CloseChannel()
        {
            _running = false;
            _server.Stop();
        }

        public void CreatePipe(string fullJid, int localPort, int remotePort)
        {
            WriteToIPC("pipe " + fullJid + " " + localPort + " " + remotePort + " tcp");
        }

        public void Quit()
        {
            WriteToIPC("quit");
        }

        public void ClosePipe(string fullJid)
        {
            WriteToIPC("close " + fullJid);
        }

        public void CancelPipe(string fullJid)
        {
            WriteToIPC("cancel " + fullJid);
            WriteToIPC(""); //flush
        }

        public void WriteToIPC(string message)
        {
            BroadcastWrite(message);
        }

        public void BroadcastWrite(string message)
        {
            lock (_writerlist)
            {
                // Failed writers are collected first and removed after the loop, because the list
                // cannot change while it is being enumerated.
                var invalidClients = new List<StreamWriter>();
                foreach (StreamWriter w in _writerlist)
                {
                    try
                    {
                        w.WriteLine(message);
                        w.Flush();
                    }
                    catch (Exception e)
                    {
                        _log.Debug("Exception when writing to client");
                        //writer is broken and needs to be removed
                        invalidClients.Add(w);
                    }
                }

                foreach (StreamWriter badWriter in invalidClients)
                {
                    try
                    {
                        _writerlist.Remove(badWriter);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
