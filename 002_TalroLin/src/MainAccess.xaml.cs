/*
 * Main window that signs a user in to a remote XML-RPC service, keeps the credentials, and shows
 * that user's computers in a filterable tree control. Sign-in runs off the UI thread through
 * Login, which fills the shared _ev with profile, groups and computers. Chains of task
 * continuations then marshal StartStopWait and LoadComponents back through the Dispatcher. Each
 * filter, expand, collapse or search action rebuilds the tree: it passes _ev to
 * CheckSelectedStatus and swaps the new control into gvContainer. A persisted connected flag and
 * two credential-store entries decide whether the next start signs in automatically.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CookComputing.XmlRpc;
using CredentialManagement;
using TalroLin.Properties;
using Control = TalroLin.UcDataBinding;

namespace TalroLin
{
    public partial class MainAccess
    {
        // Variables
        private const string PasswordName = "ServerPassword";
        /// <summary>
        /// Target names of the two credential-store entries; the user name and the password are
        /// saved, loaded and deleted as separate entries under these keys.
        /// </summary>
        private const string UserName = "ServerUser";
        /// <summary>
        /// Last credentials used, set by Connection, SaveUser and SavePassword whether or not they
        /// are also written to the credential store.
        /// </summary>
        public static string User = "";
        public static string Pass = "";
        private WordPressSharp.Models.Computer[] _computers;
        /// <summary>
        /// After each rebuild, _control, _control1 and _control2 all point at the same tree
        /// control; _control1 is the one CheckSelectedStatus assigns.
        /// </summary>
        private Control _control;

        private Control _control1;
        private Control _control2;
        /// <summary>
        /// True while the search box holds text; it selects the search overloads in
        /// CheckSelectedStatus.
        /// </summary>
        private bool _enabledSearch;
        /// <summary>
        /// Result of the latest successful Login. It starts with a null User, which LoadComponents
        /// reads as not signed in, and RefreshList reuses its Email and Password.
        /// </summary>
        private LoginArgs _ev;
        /// <summary>
        /// Set once LoadComponents succeeds; the session menu items stay disabled until then.
        /// </summary>
        private bool _status;
        /// <summary>
        /// Last text passed to CheckSelectedStatus, reused by Expand_Click and Collapse_Click so
        /// they rebuild with the same filter text.
        /// </summary>
        private string _txt = "";
        private CultureInfo _lang;
        /// <summary>
        /// When true, Login asks for a two-factor code. Only btnLogin_Click sets it to true, and
        /// Login clears it after passing the code check, so automatic start-up sign-in skips the
        /// prompt.
        /// </summary>
        private bool show2FA = false;


        public MainAccess()
        {
            InitializeComponent();
            // The culture must be set before SwitchLanguage, which reads every label from the
            // resources of the current UI culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.storedCulture);
            SwitchLanguage();
            DataComp.Visibility = Visibility.Hidden;
            BorderComp.Visibility = Visibility.Hidden;
            _ev = new LoginArgs();
            // _status is still false in a freshly built window, so the session menu items start
            // disabled here.
            if (!_status)
            {
                LogOutOpt.IsEnabled = false;
                GroupsOpt.IsEnabled = false;
                ShowOpt.IsEnabled = false;
                RefreshOpt.IsEnabled = false;
            }


            show2FA = false;
            try
            {
                // The login button and image stay hidden until it is known whether an automatic
                // sign-in will run.
                image.Visibility = Visibility.Hidden;
                LoginButton.Visibility = Visibility.Hidden;
                Show();
            }
            catch (Exception)
            {
            }

            // Auto sign-in needs the connected flag from the last session and both stored entries
            // non-empty. After LogOut_Click the flag is false and the entries are deleted, so the
            // login button shows instead.
            if (Settings.Default.connected
                && !string.IsNullOrEmpty(GetUser())
                && !string.IsNullOrEmpty(GetPassword()))
            {
                MinHeight = 525;
                // Turns the loading overlay on; a continuation in OnStartApp toggles it back off.
                StartStopWait();
                OnStartApp();
            }
            else
            {
                image.Visibility = Visibility.Visible;
                LoginButton.Visibility = Visibility.Visible;
            }
        }

        //Constructor for login out
        private MainAccess(bool connected)
        {
            // Used for logout and for a failed start-up sign-in. It clears the connected flag and
            // deletes both stored credentials before building the UI, so the next start will not
            // sign in automatically.
            RemoveCredentials();
            InitializeComponent();
            SwitchLanguage();
            DataComp.Visibility = Visibility.Hidden;
            BorderComp.Visibility = Visibility.Hidden;
            if (_status) return;
            LogOutOpt.IsEnabled = false;
            GroupsOpt.IsEnabled = false;
            ShowOpt.IsEnabled = false;
            RefreshOpt.IsEnabled = false;
        }

        private void RemoveCredentials()
        {
            // The flag is saved before the deletes, so it is already persisted if either delete
            // throws.
            Settings.Default.connected = false;
            Settings.Default.Save();
            var cred = new Credential
            {
                Target = UserName
            };
            cred.Delete();
            var cred1 = new Credential
            {
                Target = PasswordName
            };
            cred1.Delete();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Se guarda el lenguaje seleccionado en la sesión
            Settings.Default.storedCulture = Thread.CurrentThread.CurrentUICulture.Name;
            Settings.Default.Save();
        }

        
        private void StartStopWait()
        {
            // Toggles rather than sets the overlay, so every call that shows it must be matched by
            // exactly one call that hides it.
            LoadingAdorner.IsAdornerVisible = !LoadingAdorner.IsAdornerVisible;
        }

        /// <summary>
        /// Runs on a worker thread and returns true only after profile, groups and computers are
        /// all fetched, and only then replaces _ev. On failure it shows an error box and returns
        /// false, leaving _ev as it was; a failed refresh therefore keeps the previous data.
        /// </summary>
        private bool Login(string user, string pass)
        {
            var config = new WordPressSharp.WordPressSiteConfig
            {
                BlogId = 1,
                BaseUrl = "https://remote-service.example",
                Username = user,
                Password = pass
            };

            using (var client = new WordPressSharp.WordPressClient(config))
            {
                try
                {
                    // The account is queried first; the code prompt appears only if two-factor is
                    // enabled on it and show2FA is set.
                    if (client.GetUserSecure().Is2faEnabled && show2FA)
                    {
                        var code = "";

                        // Invoke blocks this worker thread until the modal code dialog closes on
                        // the UI thread, so code is filled in before Match2FACode runs.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            var wd = new GetCodeWindow();
                            wd.ShowDialog();
                            code = wd._txtCode;
                        }));

                        var key = client.Match2FACode(code);

                        if (!key.Auth)
                        {
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.ClientArea_button_Click_Error_in_login_information__ + System.Environment.NewLine + System.Environment.NewLine + key.Message,
                                Properties.Resources.ClientArea_button_Click_Error, System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Error);
                            return false;
                        }
                    }

                    show2FA = false;

                    var prof = client.GetProfile();
                    var groups = client.GetGroups();
                    // Computers are requested with the profile's Id, so the profile call must come
                    // first.
                    var comps = client.GetComputers(prof.Id, true);
                    // An extra group with ID "0" is appended after the server's groups. For
                    // example, two server groups give a three-element GroupList ending in
                    // "[Default Group]".
                    var fakeGroup = new WordPressSharp.Models.Group();
                    fakeGroup.groupID = "0";
                    fakeGroup.groupName = "[Default Group]";
                    var allGroups = new List<WordPressSharp.Models.Group>(groups) { fakeGroup };
                    _ev = new LoginArgs { User = prof, GroupList = allGroups.ToArray(), ComputerList = comps, Email = user, Password = pass};
                    return true;
                }
                catch (XmlRpcFaultException ex)
                {
                    // XML-RPC faults are shown as login errors that include the server message;
                    // any other exception shows only its own message.
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.ClientArea_button_Click_Error_in_login_information__ + System.Environment.NewLine + System.Environment.NewLine + ex.Message,
                        Properties.Resources.ClientArea_button_Click_Error, System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.Message);
                    return false;
                }
            }
        }

        private void OnStartApp()
        {
            // Connection runs on a worker. The first continuation queues the overlay toggle and
            // the second queues LoadComponents, so on the UI thread the overlay is hidden before
            // the view loads. Login's result is discarded here, and LoadComponents uses _ev.User
            // to tell success from failure.
            Task.Factory.StartNew(Connection).ContinueWith(x =>
            {
                Dispatcher.BeginInvoke(new Action(StartStopWait));
            }).ContinueWith(x =>
            {
                Dispatcher.BeginInvoke(new Action(LoadComponents));
            });
        }

        private void Connection()
        {
            // Reads both stored credentials on the worker thread and keeps them in the static
            // fields.
            User = GetUser();
            Pass = GetPassword();
            Login(User, Pass);
        }

        private void SaveUser(string username, bool storeCred)
        {
            // User is always updated; a Generic entry persisted for the local computer is written
            // only when storeCred is true.
            User = username;

            if (!storeCred) return;
            using (var cred = new Credential())
            {
                cred.Username = username;
                cred.Target = UserName;
                cred.Type = CredentialType.Generic;
                cred.PersistanceType = PersistanceType.LocalComputer;
                cred.Save();
            }
        }

        private void SavePassword(string password, bool storeCred)
        {
            // Same pattern as SaveUser, applied to the password entry under PasswordName.
            Pass = password;

            if (!storeCred) return;
            using (var cred = new Credential())
            {
                cred.Password = password;
                cred.Target = PasswordName;
                cred.Type = CredentialType.Generic;
                cred.PersistanceType = PersistanceType.LocalComputer;
                cred.Save();
            }
        }


        private string GetUser()
        {
            // The constructor treats a null or empty result as no stored user.
            using (var cred = new Credential())
            {
                cred.Target = UserName;
                cred.Load();
                return cred.Username;
            }
        }
        //GetPassword
        private string GetPassword()
        {
            using (var cred = new Credential())
            {
                cred.Target = PasswordName;
                cred.Load();
                return cred.Password;
            }
        }

        //Refresh button 
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshList();
        }

        private void RefreshList()
        {
            // Re-signs in with the credentials held in _ev, hiding the list and clearing both
            // status checks. The continuation order matches OnStartApp: hide the overlay, then
            // LoadComponents.
            LoginGrid.Visibility = Visibility.Hidden;
            OnlineOpt.IsChecked = false;
            OfflineOpt.IsChecked = false;
            StartStopWait();
            Task.Factory.StartNew(() => { Login(_ev.Email, _ev.Password); }).ContinueWith(x =>
            {
                Dispatcher.BeginInvoke(new Action(StartStopWait));
            }).ContinueWith(x =>
            {
                Dispatcher.BeginInvoke(new Action(LoadComponents));
            });
        }

        // F5 override
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                // F5 refreshes only after a login has filled _ev.Email; the initial _ev has a null
                // Email.
                if (_ev != null && _ev.Email != null)
                {
                    RefreshList();
                }
            }
        }
        Control CheckSelectedStatus(string txt)
        {
            // Without search, txt is ignored in the choice: both or neither check uses (_ev, 1,
            // ""), Online only uses (_ev, true) and Offline only uses (_ev, false). With search,
            // both or neither uses (_ev, 2, txt), and a single check uses (_ev, 3, txt) plus true
            // for Online or false for Offline. For example, search "lab" with only Offline checked
            // gives (_ev, 3, "lab", false).
            _txt = txt;
            if (!_enabledSearch)
            {
                if (OnlineOpt.IsChecked && OfflineOpt.IsChecked)
                {
                    _control1 = new Control(_ev, 1, "");
                }
                else if (OnlineOpt.IsChecked)
                    _control1 = new Control(_ev, true);
                else if (OfflineOpt.IsChecked)
                    _control1 = new Control(_ev, false);
                else
                {
                    _control1 = new Control(_ev, 1, "");
                }
            }
            else
            {
                if (OfflineOpt.IsChecked && OnlineOpt.IsChecked)
                    _control1 = new Control(_ev, 2, txt);
                else if (OfflineOpt.IsChecked)
                    _control1 = new Control(_ev, 3, txt, false);
                else if (OnlineOpt.IsChecked)
                    _control1 = new Control(_ev, 3, txt, true);
                else
                {
                    _control1 = new Control(_ev, 2, txt);
                }
            }
            return _control1;
        }
        //Search fíeld
        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            var txt = txtFilter.Text;
            // Any non-empty text turns on search mode; clearing the box falls back to the
            // non-search overloads.
            if (!string.IsNullOrEmpty(txtFilter.Text))
            {
                _enabledSearch = true;
                try{
                    _control1 = CheckSelectedStatus(txt);
                    _control1.VerticalAlignment = VerticalAlignment.Stretch;
                    _control1.HorizontalAlignment = HorizontalAlignment.Stretch;
                    // A NaN width and height mean automatic size in WPF, so with stretch alignment
                    // the control fills gvContainer.
                    _control1.Width = double.NaN;
                    _control1.Height = double.NaN;
                    _control2 = _control1;
                    _control = _control1;
                    gvContainer.Children.Clear();
                    gvContainer.Children.Add(_control2);
                }
                catch (Exception er)
                {
                     System.Windows.Forms.MessageBox.Show(er.Message);
                }
            }
            else
            {
                _enabledSearch = false;
                // This branch leaves the control's alignment and size as the control sets them.
                _control1 = CheckSelectedStatus(txt);
                _control2 = _control1;
                _control = _control1;
                gvContainer.Children.Clear();
                gvContainer.Children.Add(_control2);

            }
        }

        // View Menu - logout
        private void LogOut_Click(object sender, RoutedEventArgs e)
        {
            var messageBoxText = Properties.Resources.strExitMessage;
            var caption = Properties.Resources.strExitMessageCaption;
            var result = System.Windows.Forms.MessageBox.Show(messageBoxText, caption, System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question);
            if (result != System.Windows.Forms.DialogResult.Yes)
                return;

            // The private constructor deletes the stored credentials and clears the connected
            // flag, so the new window opens as a fresh login screen while this one closes.
            var login = new MainAccess(false);
            login.Show();
            Close();
        }
        // View Menu - Expand all
        private void Expand_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds with the last filter text and only then applies the style, so the style
            // lands on the control now in gvContainer; FindResource throws if the key is missing.
            _control = CheckSelectedStatus(_txt);
            _control2 = _control;
            gvContainer.Children.Clear();
            gvContainer.Children.Add(_control2);
            _control2.TvMain.Style = (Style)FindResource("TV_AllExpanded");
        }
        // View Menu - Collapse all
        private void Collapse_Click(object sender, RoutedEventArgs e)
        {
            // Same as Expand_Click, but applies the collapsed style.
            _control = CheckSelectedStatus(_txt);
            _control2 = _control;
            gvContainer.Children.Clear();
            gvContainer.Children.Add(_control2);
            _control2.TvMain.Style = (Style)FindResource("TV_AllCollapsed");
        }
        // View Menu - Online/Offline/All
        private void Online_Click(object sender, RoutedEventArgs e)
        {
            _control1 = _control;
            try{
                // Passes empty text, which also resets _txt, so a later expand or collapse
                // rebuilds with "" even if the search box still holds text.
                _control1 = CheckSelectedStatus("");
                _control1.VerticalAlignment = VerticalAlignment.Stretch;
                _control1.HorizontalAlignment = HorizontalAlignment.Stretch;
                _control1.Width = double.NaN;
                _control1.Height = double.NaN;
                _control2 = _control1;
                _control = _control1;
                gvContainer.Children.Clear();
                gvContainer.Children.Add(_control2);
            }
            catch (Exception er)
            {
                System.Windows.Forms.MessageBox.Show(er.Message);
            }

        }
        //Switch locale
        private void SwitchLanguage()
        {
            //Menus
            FileMenuOpt.Header = Properties.Resources.strFile;
            // Each header is reread from resources, so the result reflects whatever
            // CurrentUICulture is at the time of the call.
            LogOutOpt.Header = Properties.Resources.strLogoutMenuOpt;
            ExitOpt.Header = Properties.Resources.strExitMenuOpt;
            ViewMenuOpt.Header = Properties.Resources.strView;
            ShowOpt.Header = Properties.Resources.strShowMenuOpt;
            GroupsOpt.Header = Properties.Resources.strGroupsMenuOpt;
            RefreshOpt.Header = Properties.Resources.strRefreshMenuOpt;
            //Login screen
            LoginButton.Content = Properties.Resources.strLoginButton;
            //More Menus
            ExpandAllOpt.Header = Properties.Resources.strExpandOpt;
            CollapseAllOpt.Header = Properties.Resources.strCollapseOpt;
            OnlineOpt.Header = Properties.Resources.strOnlineOpt;
            OfflineOpt.Header = Properties.Resources.strOfflineOpt;
            //Search bar
            Search.Text = Properties.Resources.strSearch;
            //Help and about
            HelpMenu.Header = Properties.Resources.strHelp;
            HelpMenuOpt.Header = Properties.Resources.strHelpOpt;
            AboutOpt.Header = Properties.Resources.strAboutOpt;
            //Options
            optionsOpt.Header = Properties.Resources.strOptions;
            //Language change in other open windows
            var windows = OwnedWindows;
            // Only an owned ClientArea is relocalized; other owned windows keep their text.
            if(windows.Count == 0)
                return;
            var clientArea = windows.OfType<ClientArea>().FirstOrDefault();
            if (clientArea != null)
                clientArea.LocalizeWindow();
        }

        private void Options_Click(object sender, RoutedEventArgs e)
        {
            
            var options = new OptionsWindow
            {
                Top = 200,
                Left = 550,
                Owner = this
            };
            // Window_Closing is attached so that a language picked in the options window is
            // applied when it closes.
            options.Closing += Window_Closing;
            options.Show();
        }

        void Window_Closing(object sender, EventArgs e)
        {
            //change language
            if(OwnedWindows.Count == 0)
                return;
            var options = sender as OptionsWindow;
            // The language comes from the options window's language field; a null value leaves the
            // culture unchanged.
            _lang = options != null ? options.language : null;
            if (_lang == null) return;
            Thread.CurrentThread.CurrentUICulture = _lang;
            SwitchLanguage();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            if (!_status)
            {
                Close();
                return;
            }
            Close();
        }

        private void LoadComponents()
        {
            // A null _ev.User means no login has succeeded in this window. The window then reopens
            // the login screen, which deletes stored credentials, and closes itself.
            if (_ev.User == null)
            {
                var login = new MainAccess(false);
                login.Show();
                Close();
                return;
            }


            _status = true;
            // Saving the flag here lets the next start sign in automatically, but only if both
            // credentials were also stored.
            Settings.Default.connected = true;
            Settings.Default.Save();
            if (_status)
            {
                MainAccessWindow.ResizeMode = ResizeMode.CanResizeWithGrip;
                LogOutOpt.IsEnabled = true;
                GroupsOpt.IsEnabled = true;
                ShowOpt.IsEnabled = true;
                RefreshOpt.IsEnabled = true;
            }
            LoginButton.IsEnabled = false;
            LoginButton.Visibility = Visibility.Hidden;
            image.IsEnabled = false;
            image.Visibility = Visibility.Hidden;
            LoginGrid.Visibility = Visibility.Visible;
            try
            {
                _computers = _ev.ComputerList;
                DataContext = _computers;
                // Always uses the non-search overload, whatever the status checks or search text.
                _control1 = new Control(_ev, 1, "");
                var clientName = _ev.Email ?? "";
                _control1.VerticalAlignment = VerticalAlignment.Stretch;
                _control1.HorizontalAlignment = HorizontalAlignment.Stretch;
                _control1.Width = double.NaN;
                _control1.Height = double.NaN;
                _control2 = _control1;
                _control = _control1;
                _control.VerticalAlignment = VerticalAlignment.Stretch;
                _control.HorizontalAlignment = HorizontalAlignment.Stretch;
                gvContainer.HorizontalAlignment = HorizontalAlignment.Stretch;
                gvContainer.VerticalAlignment = VerticalAlignment.Stretch;
                gvContainer.Children.Clear();
                gvContainer.Children.Add(_control2);
                DataComp.Visibility = Visibility.Visible;
                BorderComp.Visibility = Visibility.Visible;
                lblTitle.Content = clientName;

            }
            catch (XmlRpcFaultException)
            {
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            finally
            {
                DataComp.Visibility = Visibility.Visible;
            }
        }

        //Login
        private void Window_LoginAttempt(object sender, LoginEventArgs e)
        {
            // Login runs on a worker. Four continuations each queue one UI action in this order:
            // close the login window, load the view, save the credentials, and on failure restore
            // the login controls. connState and loginDone are captured locals that the worker sets
            // before the continuations run.
            image.Visibility = Visibility.Hidden;
            LoginButton.Visibility = Visibility.Hidden;
            var win = sender as ClientArea;
            var connState = false;
            var loginDone = 0;

            StartStopWait();
            try
            {


                Task.Factory.StartNew(() =>
                {
                    // Login may block here on the two-factor dialog, because btnLogin_Click set
                    // show2FA.
                    connState = Login(e.Email, e.Password);
                    loginDone = 1;
                }).ContinueWith(c =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (connState)
                        {
                            // On success, the ClientArea closes and the overlay toggles off before
                            // LoadComponents runs.
                            SetWindowProperties(sender);
                        }
                    }), null);
                }).ContinueWith(c =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!connState) return;
                        _status = true;
                        LoadComponents();
                    }), null);
                }).ContinueWith(c =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!connState) return;
                        MinHeight = 530;
                        loginDone = 1;
                        // Credentials reach the credential store only when the login window's
                        // remember box is checked; otherwise only the static fields hold them.
                        if (win != null && win.chkRemCred.IsChecked == true)
                        {

                            SaveUser(e.Email, true);
                            SavePassword(e.Password, true);
                        }
                        else
                        {
                            SaveUser(e.Email, false);
                            SavePassword(e.Password, false);
                        }
                    }), null);
                }).ContinueWith(y =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Continues only for a completed but failed attempt. The ClientArea stays
                        // open, the overlay toggles off and the login button and image return.
                        if (loginDone != 1 || connState) return;
                        
                        if (win == null) { return; }
        
                        win.Shutdown = false;
                        StartStopWait();
                        image.Visibility = Visibility.Visible;
                        LoginButton.Visibility = Visibility.Visible;
                    }), null);
                });
            }
            catch (Exception)
            {
            }
            
        }

        private void SetWindowProperties(object sender)
        {
            var win = sender as ClientArea;
            if (win == null) return;
            // Window_Closed is detached first, so closing the login window here does not re-enable
            // the login button.
            win.Closed -= Window_Closed;
            win.Close();
            StartStopWait();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null) return;
            // The button stays disabled until the ClientArea closes, when Window_Closed re-enables
            // it.
            button.IsEnabled = false;
            var win = new ClientArea
            {
                Top = 200,
                Left = 550,
                Owner = this
            };
            // Each case assigns a new culture with the same name the thread already has; any other
            // name leaves the culture as it is.
            switch (Thread.CurrentThread.CurrentUICulture.Name)
            {
                case "en":
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                    break;
                case "es":
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("es");
                    break;
                case "fr":
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr");
                    break;
                case "nl":
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl");
                    break;
                case "de":
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("de");
                    break;
                case "pt":
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt");
                    break;
            }
            // Enables the two-factor prompt in Login for this interactive sign-in.
            show2FA = true;
            win.LoginAttempt += Window_LoginAttempt;
            win.Closed += Window_Closed;
            win.Show();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            LoginButton.IsEnabled = true;
        }

        //help and about
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help page with the system's default handler for the address.
            System.Diagnostics.Process.Start("https://remote-service.example/cc-help-page/");
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            // Opened modeless and without an owner.
            var about = new AboutWindow();
            
            about.Show();
        }

    }
}
