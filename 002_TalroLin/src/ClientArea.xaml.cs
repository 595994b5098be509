/*
 * Signs the user in from an e-mail field and a password field. The Login button rejects empty
 * input, sets Shutdown and raises LoginAttempt with both values, and the subscribers do the actual
 * sign-in. Because the event runs synchronously, exceptions from subscribers land in the button
 * handler's catch blocks, which clear Shutdown again. Closing the window asks for confirmation
 * unless Shutdown is set. While a field is empty it shows a gray hint drawn by a brush resource,
 * and LocalizeWindow replaces the label, button and hint texts with resource strings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PasswordBox = System.Windows.Controls.PasswordBox;
using System.ComponentModel;
using CookComputing.XmlRpc;
using System.Windows.Media;
using System.Windows.Forms;
using TalroLin.Properties;
using Button = System.Windows.Controls.Button;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.Forms.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace TalroLin
{
    /// <summary>
    /// Interaction logic for ClientArea.xaml
    /// </summary>
    public partial class ClientArea
    {
        public ClientArea()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised once for each Login click that passes the empty-field check; the args carry the
        /// typed e-mail and password.
        /// </summary>
        public event EventHandler<LoginEventArgs> LoginAttempt;

        /// <summary>
        /// When true, OnClosing skips the exit prompt and lets the window close.
        /// </summary>
        public bool Shutdown = false;

        private void OnLoginAttempt(LoginEventArgs args)
        {
            if ( LoginAttempt != null )
                LoginAttempt( this, args );
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (Shutdown) return;
            var message = Properties.Resources.strExitMessage;
		    var caption = Properties.Resources.strExitMessageCaption;
		    // Answering Yes returns with e.Cancel still false, so the close goes ahead; any other
		    // answer cancels it.
		    if(System.Windows.Forms.MessageBox.Show(
                message, 
                caption, 
                MessageBoxButtons.YesNo, 
                MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes) return;
            e.Cancel = true;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            string user = txtUser.Text;
            string psw = txtPassword.Password;

            // Only exactly empty strings are refused; a value made of spaces passes on to the
            // event.
            if (user == "" || psw == "")
            {
                MessageBox.Show(Properties.Resources.ClientArea_button_Click___Insert_User_Name_and_Password, Properties.Resources.ClientArea_button_Click_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                txtUser.Focus();
                return;
            }

            try
            {
                LoginEventArgs args = new LoginEventArgs
                {
                    Email = user,
                    Password = psw
                };

                // Set before raising the event, so a subscriber that closes this window after
                // signing in is not stopped by the exit prompt.
                Shutdown = true;
                OnLoginAttempt(args);

            }
            catch (XmlRpcFaultException)
            {
                Shutdown = false;
                // An XML-RPC fault thrown by a subscriber is shown as a login-information error;
                // any other exception shows its own message.
                MessageBox.Show(Properties.Resources.ClientArea_button_Click_Error_in_login_information__, "Error ", MessageBoxButtons.OK, MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                Shutdown = false;
                MessageBox.Show(ex.Message);
            }
        }

        public void LocalizeWindow()
        {
            lblLogin.Content = Properties.Resources.strLogin;
            lblEmail.Content = Properties.Resources.strEmail;
            lblPassword.Content = Properties.Resources.strPassword;
            btnLogin.Content = Properties.Resources.strLoginButton;
            SetBackgroundValues();
            chkRemCred.Content = Properties.Resources.strCredentialsOpt;
        }

        private void SetBackgroundValues()
        {
            SetUserBackgroundValues();
            SetPasswordBackgroundValues();
        }

        private void SetUserBackgroundValues()
        {
            // Once text is typed the background is no longer the hint brush, and there is nothing
            // to relabel.
            if (!(txtUser.Background is VisualBrush visualBrush))
                return;
            // Relies on the resource layout: a Grid whose first child is the hint TextBlock.
            if ((visualBrush.Visual as Grid)?.Children[0] is TextBlock textBlock) textBlock.Text = Properties.Resources.strEmailInput;
        }

        private void SetPasswordBackgroundValues()
        {
            if (!(txtPassword.Background is VisualBrush visualBrush))
                return;
            if ((visualBrush.Visual as Grid)?.Children[0] is TextBlock textBlock) textBlock.Text = Properties.Resources.strPasswordInput;
        }

        private void txtEmail_EmailChanged(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;
            if (textBox.Text.Length == 0)
            {
                // The brush resources are not shared, so each lookup yields a new brush carrying
                // the XAML default text, which is why the localized hint is set again right after.
                textBox.SetResourceReference(BackgroundProperty, "EmailBackground");
                textBox.Background.Opacity = 1;
                SetUserBackgroundValues();
            }
            else
            {
                // Dropping the local value removes the hint and leaves the control's default
                // background behind the typed text.
                textBox.ClearValue(BackgroundProperty);
            }
        }

        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (!(sender is PasswordBox passwordBox))
                return;
            if (passwordBox.Password.Length == 0)
            {
                passwordBox.SetResourceReference(BackgroundProperty, "PasswordBackground");
                passwordBox.Background.Opacity = 1;
                SetPasswordBackgroundValues();
            }
            else
            {
                passwordBox.ClearValue(BackgroundProperty);
            }
        }
    }
}
