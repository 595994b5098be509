/*
 * Named-pipe end that reads. After a peer connects, the callback signals ConnectedEvent and reads
 * newline-delimited messages until end of stream, raising MessageReceived for each one. At end of
 * stream it raises PipeEos. In every case it then disconnects the pipe and raises
 * PipeStreamDisconnect, even after an exception.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NLog;

namespace TalroLin.IPC
{
    public class PipeServer : NamedPipeBase
    {

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler PipeEos;
        public event EventHandler PipeStreamDisconnect;

        public PipeServer()
        {
            Task.Factory.StartNew(() =>
            {
                Log = LogManager.GetLogger("NamedPipeServer");
            });
        }

        private void OnMessageReceived(MessageReceivedEventArgs e)
        {
            MessageReceived?.Invoke(this, e);
        }

        private void OnPipeDisconnect()
        {
            // Make sure that someone is subscribing event
            PipeStreamDisconnect?.Invoke(this, EventArgs.Empty);
        }
        private void OnPipeEos()
        {
            // Make sure that someone is subscribing event
            PipeEos?.Invoke(this, EventArgs.Empty);
        }

        protected override void WaitForConnectionCallBack(IAsyncResult iar)
        {

            try
            {
                NamedPipeStream.EndWaitForConnection(iar);

                ConnectedEvent.Set();

                // Disposing the reader also closes the pipe stream, which is why the Disconnect
                // below can throw ObjectDisposedException.
                using (StreamReader sr = new StreamReader(NamedPipeStream))
                {
                    // One args object is reused for every line, so a handler must copy MessageData
                    // if it keeps the value past the call.
                    var mrea = new MessageReceivedEventArgs();

                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        if (line != null)
                        {
                            mrea.MessageData = line;
                            OnMessageReceived(mrea);
                        }
                    }

                    Log.Debug("End of stream received from pipeServer. Closing NamedPipeServer down.");
                    OnPipeEos();

                }
            }
            catch (Exception e)
            {
                Log?.Debug(e);
            }

            try
            {
                NamedPipeStream.Disconnect();
            }
            catch (ObjectDisposedException)
            {
                //NamedPipeStream is already disposed of (ensure DC). Generally safe to ignore this.
                Log?.Debug("NamedPipeStream is already disposed of (ensure DC). Generally safe to ignore this.");
            }
            catch (Exception exception)
            {
                Log?.Debug(exception);
            }

             // Raised after every connection ends, whether by end of stream or by an exception.
             OnPipeDisconnect();
        }

    }
}
