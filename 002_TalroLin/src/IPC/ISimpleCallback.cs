namespace TalroLin.IPC
{
    using System.ServiceModel;

    /// <summary>
    ///     Callback interface for the signaling communication manager
    /// </summary>
    [ServiceContract]
    public interface ISimpleCallback
    {
        /// <summary>
        /// Sends a message over the callback
        /// </summary>
        /// <param name="message">Message to send</param>
        [OperationContract(IsOneWay = true)]
        void SendCallbackMessage(string message);
    }
}
