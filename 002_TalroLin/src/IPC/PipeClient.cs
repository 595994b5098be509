/*
 * Named-pipe end that only writes: its callback signals ConnectedEvent when a peer connects, which
 * lets the base class writes proceed.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using NLog;

namespace TalroLin.IPC
{
    public class PipeClient : NamedPipeBase
    {
        public PipeClient()
        {
            // The logger is fetched on a background task, so it may still be null when the
            // callback runs.
            Task.Factory.StartNew(() =>
            {
                Log = LogManager.GetLogger("NamedPipeClient");
            });
        }

        protected override void WaitForConnectionCallBack(IAsyncResult iar)
        {
            try
            {
                NamedPipeStream.EndWaitForConnection(iar);
                ConnectedEvent.Set();
            }
            catch (Exception e)
            {
                Log?.Debug(e);
            }
        }
    }
}
