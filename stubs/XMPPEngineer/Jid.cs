// Stand-in for the XMPP client library: an XMPP address such as node@domain/resource.
namespace XMPPEngineer
{
    public class Jid
    {
        private readonly string _jid;

        public Jid(string jid)
        {
            _jid = jid;
        }

        public override string ToString()
        {
            return _jid;
        }
    }
}
