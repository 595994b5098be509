/*
 * Event data that carries one received text line from a pipe or socket.
 */
using System;

namespace TalroLin.IPC
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public string MessageData { get; set; }
    }
}
