/*
 * Carries an email and a password as event data; both fields start null.
 */
using System;

namespace TalroLin
{
    public class LoginEventArgs : EventArgs
    {
        public string Email;
        public string Password;
    }
}
