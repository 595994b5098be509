// Stand-in for the XMPP client library: a message stanza, kept as its XML element in Data.
using System.Globalization;
using System.Xml;

namespace XMPPEngineer.Im
{
    public class Message
    {
        internal const string ClientNamespace = "jabber:client";

        public Message(Jid to, string body, string subject, string thread, Jid from, MessageType type,
            CultureInfo language)
        {
            Data = new XmlDocument().CreateElement("message", ClientNamespace);
            SetAttribute("to", to?.ToString());
            SetAttribute("from", from?.ToString());
            Data.SetAttribute("type", type.ToString().ToLowerInvariant());
            SetAttribute("xml:lang", language?.Name);
            AddChild("subject", subject);
            AddChild("body", body);
            AddChild("thread", thread);
        }

        internal Message(XmlElement data)
        {
            Data = data;
        }

        /// <summary>
        /// The sender, from the stanza's from attribute.
        /// </summary>
        public Jid From => Data.HasAttribute("from") ? new Jid(Data.GetAttribute("from")) : null;

        /// <summary>
        /// The message element; child elements added to it go out with the stanza.
        /// </summary>
        public XmlElement Data { get; }

        private void SetAttribute(string name, string value)
        {
            if (value != null) Data.SetAttribute(name, value);
        }

        private void AddChild(string name, string text)
        {
            if (text == null) return;
            var child = Data.OwnerDocument.CreateElement(name, ClientNamespace);
            child.InnerText = text;
            Data.AppendChild(child);
        }
    }
}
