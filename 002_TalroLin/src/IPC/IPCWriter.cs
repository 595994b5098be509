namespace TalroLin.IPC
{
    /// <summary>
    ///     Interface for communication manager
    /// </summary>
    public interface IPCWriter
    {
        void CreatePipe(string fullJid, int localPort, int remotePort);

        /// <summary>
        /// Closes all connection, Quit the appliction
        /// </summary>
        void Quit();

        /// <summary>
        /// Closes Connection to an full jid such as host@domain/resource, without the ability to reconnect
        /// </summary>
        /// <param name="fullJid">Full jid of host to close connection to</param>
        void ClosePipe(string fullJid);

        void CancelPipe(string fullJid);

        /// <summary>
        /// Writes message to all connected channels
        /// </summary>
        /// <param name="message">message to write</param>
        void WriteToIPC(string message);

        /// <summary>
        /// Closes the channel with out sending a close message (for cleanup)
        /// </summary>
        void CloseChannel();
    }
}
