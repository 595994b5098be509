/*
 * Carries a login's results: the email and password used, plus the fetched profile, groups and
 * computers.
 */
using System;

namespace TalroLin
{
    public class LoginArgs : EventArgs
    {
        public string Email;
        public string Password;

        public WordPressSharp.Models.User User { get; set; }

        public WordPressSharp.Models.Group[] GroupList { get; set; }

        public WordPressSharp.Models.Computer[] ComputerList { get; set; }
    }
}
