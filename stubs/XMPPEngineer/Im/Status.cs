// Stand-in for the XMPP client library: the presence that XmppClient.SetStatus announces.
namespace XMPPEngineer.Im
{
    public class Status
    {
        public Status(Availability availability, string message, int priority)
        {
            Availability = availability;
            Message = message;
            Priority = priority;
        }

        public Availability Availability { get; }

        public string Message { get; }

        public int Priority { get; }
    }
}
