/*
 * TCP client that connects to a fixed local port when it is constructed. A background thread then
 * reads newline-delimited lines, raising MessageReceived for each one and echoing it to the
 * console. Write sends one line over the same connection. A failed connect is only logged, which
 * leaves the streams unset.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using NLog;

namespace TalroLin.IPC
{
    public class SocketClient
    {
        private readonly Logger _log;

        private readonly TcpClient _client;

        private Stream _s;

        private StreamReader _sr;

        private StreamWriter _sw;

        public SocketClient()
        {
            _log = LogManager.GetLogger("SocketClient");

            _log.Debug("SocketClientLogger created.");
            try
            {
                _client = new TcpClient();
                Connect();
                _log.Debug("Initialize TcpClient and connect client");
            }
            catch (Exception e)
            {
                _log.Warn(e, "Error when connecting client");
            }
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        private void OnMessageReceived(MessageReceivedEventArgs e)
        {
            MessageReceived?.Invoke(this, e);
        }

        public void Connect()
        {
            // The streams must exist before the reader thread starts, so CreateStreams runs first.
            _client.Connect("localhost", 5000);
            CreateStreams();

            // This is a background thread, so it does not keep the process alive.
            new Thread(ServerCommunication) { IsBackground = true }.Start();
        }

        public void CreateStreams()
        {
            _s = _client.GetStream();
            _sr = new StreamReader(_s);
            _sw = new StreamWriter(_s);
            _sw.AutoFlush = true;
        }

        public void ServerCommunication()
        {
            try
            {
                // The same args object is reused for every line, so a handler must copy
                // MessageData to keep it.
                var mrea = new MessageReceivedEventArgs();

                while (!_sr.EndOfStream)
                {
                    string line = _sr.ReadLine();
                    if (line != null)
                    {
                        mrea.MessageData = line;
                        OnMessageReceived(mrea);
                        //client tool would process the operation request
                        Console.WriteLine(line);
                    }
                }

                // Reached when the server closes its side. The finally block then closes the
                // client in every case.
                _s.Close();
            }
            catch (Exception exception)
            {
                _log.Warn(exception, "Error ServerComunication");
            }
            finally
            {
                _client.Close();
            }
        }

        private event OnWriteEvent _writeToSocketEvent;

        public void Write(string command)
        {
            try
            {
                // AutoFlush, set in CreateStreams, sends the line at once. Any exception,
                // including one from a writer that was never created, is logged and not thrown.
                _sw.WriteLine(command);
            }
            catch (Exception e)
            {
                _log.Warn(e, "Error when writing line");
            }
        }
    }
}
