// Stand-in for the client of the remote sign-in and computer service, which can't be had here. It
// answers from RemoteService.xml beside the program: accounts with a password and an optional 2FA
// code, their groups and their computers. Like the real service, it faults on wrong credentials.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CookComputing.XmlRpc;
using WordPressSharp.Models;

namespace WordPressSharp
{
    public class WordPressClient : IDisposable
    {
        private const string DataFile = "RemoteService.xml";
        private readonly WordPressSiteConfig _config;

        public WordPressClient(WordPressSiteConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// The signed-in account; every call checks the credentials again, as the service does.
        /// </summary>
        private XElement Account()
        {
            var data = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataFile));
            var account = data.Root?.Elements("Account").FirstOrDefault(a =>
                string.Equals((string)a.Attribute("Username"), _config.Username, StringComparison.OrdinalIgnoreCase) &&
                (string)a.Attribute("Password") == _config.Password);
            if (account == null) throw new XmlRpcFaultException("Incorrect username or password.");
            return account;
        }

        public UserSecure GetUserSecure()
        {
            return new UserSecure { Is2faEnabled = !string.IsNullOrEmpty((string)Account().Attribute("Code")) };
        }

        public CodeMatch Match2FACode(string code)
        {
            var auth = (string)Account().Attribute("Code") == code;
            return new CodeMatch { Auth = auth, Message = auth ? "" : "The verification code is not valid." };
        }

        public User GetProfile()
        {
            return new User { Id = (string)Account().Attribute("Id") };
        }

        public Group[] GetGroups()
        {
            return Groups(Account());
        }

        private static Group[] Groups(XElement account)
        {
            return account.Elements("Group")
                .Select(g => new Group { groupID = (string)g.Attribute("Id"), groupName = (string)g.Attribute("Name") })
                .ToArray();
        }

        /// <summary>
        /// The signed-in user's computers, with all their details whatever the flag asks for.
        /// </summary>
        public Computer[] GetComputers(string userId, bool withDetails)
        {
            var account = Account();
            var groups = Groups(account);
            return account.Elements("Computer").Select(c => new Computer
            {
                Id = (string)c.Attribute("Id"),
                ComputerName = (string)c.Attribute("Name"),
                Hostname = (string)c.Attribute("Hostname"),
                Online = (bool?)c.Attribute("Online") ?? false,
                GroupId = (string)c.Attribute("Group"),
                GroupName = groups.FirstOrDefault(g => g.groupID == (string)c.Attribute("Group"))?.groupName,
                InternalIp = (string)c.Attribute("InternalIp"),
                ExternalIp = (string)c.Attribute("ExternalIp"),
                Jid = (string)c.Attribute("Jid"),
                JoinAuth = (string)c.Attribute("JoinAuth"),
                JoinHash = (string)c.Attribute("JoinHash")
            }).ToArray();
        }

        public bool RestartRemoteAccess(int computerId)
        {
            return OwnComputer(computerId);
        }

        public bool RestartComputer(int computerId)
        {
            return OwnComputer(computerId);
        }

        /// <summary>
        /// The stand-in commands no machine: it only accepts the user's own computers.
        /// </summary>
        private bool OwnComputer(int computerId)
        {
            if (Account().Elements("Computer").All(c => (int)c.Attribute("Id") != computerId))
                throw new XmlRpcFaultException("Sorry, you are not allowed to restart this computer.");
            return true;
        }

        public void Dispose()
        {
        }
    }
}
