/*
 * Provides the shared named-pipe end that sends text commands to another process. Initialize
 * creates the pipe and starts an asynchronous wait for a peer, and the subclass callback handles
 * the moment a peer connects. That callback must set ConnectedEvent before any write can go
 * through. Each write waits up to three seconds for the event, then sends one newline-terminated
 * command such as pipe, close, cancel or quit. CloseChannel resets the event, so later writes are
 * dropped once that wait times out.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using NLog;

namespace TalroLin.IPC
{
    public abstract class NamedPipeBase : IPCWriter
    {
        /// <summary>
        /// Manual reset: once set, it stays signalled, so later writes pass without waiting until
        /// CloseChannel resets it.
        /// </summary>
        protected readonly ManualResetEvent ConnectedEvent = new ManualResetEvent(false);
        protected Logger Log;
        protected NamedPipeServerStream NamedPipeStream;
        private StreamWriter _pipeWriter;

        public void Initialize(string pipeName)
        {
            NamedPipeStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2, PipeTransmissionMode.Message,
            PipeOptions.WriteThrough | PipeOptions.Asynchronous);

            NamedPipeStream.BeginWaitForConnection(WaitForConnectionCallBack, NamedPipeStream);
        }

        protected abstract void WaitForConnectionCallBack(IAsyncResult iar);

        public void WriteToIPC(string message)
        {
            try
            {
                //Until canceled pipe is actually connected or timeout we drop messages
                if (!ConnectedEvent.WaitOne(3000))
                {
                    Log.Debug("Pipe is not connected! Dropping message:" + message);
                    return;
                }

                // The writer is created on the first write that finds the pipe connected and is
                // reused after that. AutoFlush pushes each line out at once.
                if (_pipeWriter == null)
                {
                    _pipeWriter = new StreamWriter(NamedPipeStream)
                    {
                        AutoFlush = true
                    };
                }
                _pipeWriter.WriteLine(message);
            }
            catch (ObjectDisposedException e)
            {
                Log.Debug(e, "Stream is open but we could not write. Message is blocking?");
            }
            catch (ArgumentException e)
            {
                Log.Debug(e, "Stream is not writable.");
            }
            catch (Exception e)
            {
                Log.Debug(e);
            }
        }

        public void CloseChannel()
        {
            ConnectedEvent.Reset();
            // Failures from Disconnect and Close are ignored, so both steps are always attempted.
            try
            {
                NamedPipeStream.Disconnect();
            }
            catch (Exception) {}
            try
            {
                NamedPipeStream.Close();
            }
            catch (Exception) {}
        }

        /// <summary>
        /// The peer reads space-separated fields: the jid, the local port, the remote port, then
        /// the literal tcp.
        /// </summary>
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
    }
}
