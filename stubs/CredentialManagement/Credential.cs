// Stand-in for the CredentialManagement library: one Windows Credential Manager entry, stored and
// read through the served package AdysTech.CredentialManager.
using System;
using System.Net;
using AdysTech.CredentialManager;

namespace CredentialManagement
{
    public enum CredentialType
    {
        Generic = 1
    }

    public enum PersistanceType
    {
        LocalComputer = 2
    }

    public class Credential : IDisposable
    {
        public string Target { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public CredentialType Type { get; set; } = CredentialType.Generic;

        public PersistanceType PersistanceType { get; set; } = PersistanceType.LocalComputer;

        private AdysTech.CredentialManager.CredentialType StoreType => (AdysTech.CredentialManager.CredentialType)Type;

        /// <summary>
        /// Stores the entry; either field may be empty.
        /// </summary>
        public bool Save()
        {
            var credential = new NetworkCredential(Username ?? "", Password ?? "");
            return CredentialManager.SaveCredentials(Target, credential, StoreType, true,
                (Persistence)PersistanceType) != null;
        }

        /// <summary>
        /// Reads the stored entry into Username and Password; false when there is none.
        /// </summary>
        public bool Load()
        {
            var credential = CredentialManager.GetCredentials(Target, StoreType);
            if (credential == null) return false;
            Username = credential.UserName;
            Password = credential.Password;
            return true;
        }

        /// <summary>
        /// Removes the stored entry; false when there is none.
        /// </summary>
        public bool Delete()
        {
            try
            {
                return CredentialManager.RemoveCredentials(Target, StoreType);
            }
            catch (CredentialAPIException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Username = null;
            Password = null;
        }
    }
}
