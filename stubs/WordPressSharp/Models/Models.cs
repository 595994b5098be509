// Stand-in for the remote service client: the answers that TalroLin reads.
namespace WordPressSharp.Models
{
    public class User
    {
        public string Id { get; set; }
    }

    public class UserSecure
    {
        public bool Is2faEnabled { get; set; }
    }

    public class CodeMatch
    {
        public bool Auth { get; set; }

        public string Message { get; set; }
    }

    public class Group
    {
        public string groupID { get; set; }

        public string groupName { get; set; }
    }

    public class Computer
    {
        public string Id { get; set; }

        public string ComputerName { get; set; }

        public string Hostname { get; set; }

        public bool Online { get; set; }

        public string GroupId { get; set; }

        public string GroupName { get; set; }

        public string InternalIp { get; set; }

        public string ExternalIp { get; set; }

        public string Jid { get; set; }

        public string JoinAuth { get; set; }

        public string JoinHash { get; set; }
    }
}
