// Stand-in for the XMPP client library: the arguments of XmppClient's Message and Error events.
using System;

namespace XMPPEngineer.Im
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(Jid jid, Message message)
        {
            Jid = jid;
            Message = message;
        }

        public Jid Jid { get; }

        public Message Message { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
