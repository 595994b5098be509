using System;
using System.Diagnostics;
using System.Windows;
using WordPressSharp;
using WordPressSharp.Models;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;

namespace TalroLin
{
    public partial class ComputerInfo
    {
        private Computer _computer;
        private string _joinAuth;
        private string _joinHash;

        public ComputerInfo()
        {
            InitializeComponent();
        }

       

        public void Load(Computer computer)
        {
            InitializeComponent();
            _computer = computer;
            LoadInfo();
        }

        public void SetAuth(string joinAuth, string joinHash)
        {
            _joinAuth = joinAuth;
            _joinHash = joinHash;
        }

        private void LoadInfo()
        {

            // Online true shows "Online", false shows "Offline".
            string status = !_computer.Online ? "Offline" : "Online";
            
             
            lblName.Text = _computer.ComputerName;
            lblHN2.Text = _computer.Hostname;
            lblHNStatus2.Text = status;
            lblGN2.Text = _computer.GroupName;
            lblIntIP2.Text = _computer.InternalIp;
            lblExtIP2.Text = _computer.ExternalIp;
            lblJid2.Text = _computer.Jid;
        }

        /// <summary>
        /// optId 1 picks the remote-access message and any other value picks the computer-restart
        /// one; only a No answer returns false.
        /// </summary>
        private bool confirmationMessage(int optId)
        {
            string message;
            string caption;
            if( optId == 1)
            {
                message = Properties.Resources.strRestartRemoteAccessConfirmationMessage;
                caption = Properties.Resources.strConfirmationMessageCaption;
            }
            else
            {
                message = Properties.Resources.strRestartComputerConfirmationMessage;
                caption = Properties.Resources.strConfirmationMessageCaption;
            }

            if (System.Windows.Forms.MessageBox.Show(message, caption, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
            {
                return false;
            }

            return true;
        }
        private void RestartRemoteAccess(object sender, RoutedEventArgs e)
        {
            if (confirmationMessage(1))
            {
                string user = MainAccess.User;
                string pass = MainAccess.Pass;

                var accessSite = new WordPressSiteConfig()
                {
                    BlogId = 1,
                    BaseUrl = "https://lannofen.example",
                    Username = user,
                    Password = pass
                };

                // The client is disposed as soon as the single call returns or throws.
                using (var wordPressClient = new WordPressClient(accessSite))
                {
                    try
                    {
                        // A non-numeric or out-of-range id throws here, and the catch below shows
                        // that message instead of sending the request.
                        int computerId = Convert.ToInt32(_computer.Id);

                        wordPressClient.RestartRemoteAccess(computerId);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        private void LegacyConnection(object sender, RoutedEventArgs e)
        {
            // Escaping keeps spaces or an ampersand in the name from splitting the parameters,
            // e.g. "Lab & Test" becomes "Lab%20%26%20Test".
            string compName = Uri.EscapeDataString(_computer.ComputerName);

            // Parameters are joined with ampersands after the chat ID; the join values come out
            // empty if SetAuth was never called.
            string param = "lannofen://" + _computer.Jid + "&joinauth=" + _joinAuth + "&joinhash=" + _joinHash + "&compname=" + compName;

            var start = new ProcessStartInfo
            {
                FileName = "lannofen.exe",
                Arguments = param
            };

            var p = new Process {StartInfo = start};
            p.Start();
        }

        private void RestartComputer(object sender, RoutedEventArgs e)
        {
            if (confirmationMessage(2))
            {
                string user = MainAccess.User;
                string pass = MainAccess.Pass;

                var accessSite = new WordPressSiteConfig()
                {
                    BlogId = 1,
                    BaseUrl = "https://lannofen.example",
                    Username = user,
                    Password = pass
                };

                using (var wordPressClient = new WordPressClient(accessSite))
                {
                    try
                    {
                        // Uses the same id conversion and error handling as the remote-access
                        // restart, but sends RestartComputer.
                        int computerId = Convert.ToInt32(_computer.Id);

                        wordPressClient.RestartComputer(computerId);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }


                }
            }

        }
    }
}
