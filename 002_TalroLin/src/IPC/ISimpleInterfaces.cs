using System.ServiceModel;

namespace TalroLin.IPC
{
    public interface ISimpleInterfaces
    {
        [OperationContract]
        bool Connect();

        [OperationContract(IsOneWay = true)]
        bool AddJid(string jid);
    }
    //One way, we'll keep this for an example, but likely we'll go to TCP
    public interface ISimpleCallback
    {
        [OperationContract(IsOneWay = true)]
        void SendCallbackMessage(string message);
    }
}
