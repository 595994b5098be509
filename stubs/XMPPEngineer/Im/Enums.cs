// Stand-in for the XMPP client library: the presence and message kinds that TalroLin sends.
namespace XMPPEngineer.Im
{
    public enum Availability
    {
        Online
    }

    public enum MessageType
    {
        Normal
    }
}
