using System.ServiceModel;

namespace TalroLin.IPC
{
    /// <summary>
    /// Simple Interfaces for communication manger that manages signaling
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ISimpleCallback))]
    public interface ISimpleInterfaces
    {
        /// <summary>
        /// Connects to host for signaling, automatically creates jids
        /// </summary>
        /// <returns>
        /// Whether connection was a success
        /// </returns>
        [OperationContract]
        bool Connect();

        /// <summary>
        /// Opens a connection to a new specific jid
        /// </summary>
        /// <param name="jid">Jid to connect to</param>
        /// <returns>Whether creation of pipe was a success</returns>
        [OperationContract]
        bool AddJid(string jid);
    }
}
