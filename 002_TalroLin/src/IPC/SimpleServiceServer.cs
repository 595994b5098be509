using System;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;

namespace TalroLin.IPC
{
    //values for InstanceContextMode are PerCall, PerSession, or Single. PerCall is overwhelmingly the best option for performance, but I
    //went for this since session management is easy using this method
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SimpleServiceServer : ISimpleInterfaces
    {
        public SimpleServiceServer(ConnManager connManager)
        {
            _connManager = connManager;
        }

        private static ISimpleCallback Callback { get; set; }

        private readonly ConnManager _connManager;
        //remember, no clients here, this is the service
        //just a basic method which allows a client to connect
        //to the service and register the callback / create one way channel to client
        public bool Connect()
        {
            try
            {
                Callback = OperationContext.Current.GetCallbackChannel<ISimpleCallback>();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        //just some method to call by the service I'm going to defer this function chain
        public bool AddJid(string jid)
        {
            string[] splitted = jid.Split(';');
            Regex rgx = new Regex("^[a-zA-Z0-9]+$");
            if (rgx.IsMatch(splitted[0]) == false)
            {
                return false;
            }
            if (splitted.Length == 2)
            {
                App.JidNameMap[splitted[0]] = AppHelper.UrlDecode(splitted[1]);
            }

            _connManager.InitializePipe(splitted[0], true);
            return true;
        }
    }
}
