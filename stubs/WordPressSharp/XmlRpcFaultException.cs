// Stand-in for the XML-RPC library's fault: the error answer of the remote service.
using System;

namespace CookComputing.XmlRpc
{
    public class XmlRpcFaultException : Exception
    {
        public XmlRpcFaultException(string faultString) : base(faultString)
        {
        }
    }
}
