/*
 * Sends text commands as lines to a supplied StreamWriter. CreatePipe sends only a dataChannel
 * command with the jid and ignores both ports, and reconnect and iceRestart commands are also
 * offered. CloseChannel closes the writer, after which writes throw.
 */
using System.IO;
namespace TalroLin.IPC
{
    class StandardInputWriter : IPCWriter
    {
        private StreamWriter _writer;

        public StandardInputWriter(StreamWriter writer)
        {
            _writer = writer;
            // AutoFlush makes each command reach the reader without an explicit Flush.
            _writer.AutoFlush = true;
        }
        public void CreatePipe(string fullJid, int localPort, int remotePort)
        {
            WriteToIPC("dataChannel " + fullJid);
        }

        public void ReconnectPipe(string fullJid)
        {
            WriteToIPC("reconnect " + fullJid);
        }


        public void IceRestartPipe(string fullJid)
        {
            WriteToIPC("iceRestart " + fullJid);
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
            _writer.WriteLine(message);
        }

        public void CloseChannel()
        {
            _writer.Close();
        }
    }

}
