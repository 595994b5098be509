/*
 * Callback receiver for the service that ignores every message it gets.
 */
namespace TalroLin.IPC
{
    class SimpleServiceClient : ISimpleCallback
    {
        public void SendCallbackMessage(string message)
        {
        }
    }
}
