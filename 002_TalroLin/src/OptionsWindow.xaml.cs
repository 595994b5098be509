/*
 * Lets the user edit proxy and language settings and saves them in two places: the application
 * settings, and a .reg file imported by an elevated reg.exe. The save button first applies the
 * chosen culture, then saves the settings, then builds one registry line per proxy field through
 * the Set* helpers and WriteRegistryKey. Blank or unparsable lines are dropped. Existing values
 * are loaded into the controls when the window is built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using TalroLin.Properties;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Controls;

namespace TalroLin
{
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow
    {
        /// <summary>
        /// Holds the culture that ChangeLanguage applies; it stays null until the user saves with a
        /// language selected.
        /// </summary>
        public CultureInfo language;
        // constructor
        public OptionsWindow()
        {
            // The XAML controls only exist after InitializeComponent, so it must run before the
            // two loaders below read or set them.
            InitializeComponent();
            setStoredCulture();
            loadSettings();
        }

        /// <summary>
        /// Sets each control from the stored settings. The proxy type is matched by its display
        /// text, which is the same text getProxyType saves from the selected item's Content.
        /// </summary>
        private void loadSettings()
        {
            cbProxyType.Text = Settings.Default.proxyType;

            txtBoxAddress.Text = Settings.Default.serverAddress;
            txtBoxPort.Text = Settings.Default.serverPort;
            txtBoxUsername.Text = Settings.Default.proxyUsername;
            txtBoxPassword.Text = Settings.Default.proxyPassword;
        }

        // Initialize language options in Options window
        private void setStoredCulture()
        {
            // The stored code is the Name of a cbLang item saved by ChangeLanguage. A code not
            // listed below leaves the language box as the XAML set it.
            string langCode = Settings.Default.storedCulture;

            switch (langCode)
            {
                case "en":
                    cbLang.Text = Properties.Resources.strLanguageEnglishOpt;
                    break;
                case "es":
                    cbLang.Text = Properties.Resources.strLanguageSpanishOpt;
                    break;
                case "fr":
                    cbLang.Text = Properties.Resources.strLanguageFrenchOpt;
                    break;
                case "nl":
                    cbLang.Text = Properties.Resources.strLanguageDutchOpt;
                    break;
                case "de":
                    cbLang.Text = Properties.Resources.strLanguageGermanOpt;
                    break;
                case "pt":
                    cbLang.Text = Properties.Resources.strLanguagePortugueseOpt;
                    break;
            }
        }

        // verify user inputs digits only in port entry
        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled stops the typed text from reaching the box, so "8a" or "-" is
            // rejected while "8080" gets through.
            e.Handled = !IsTextAllowed(e.Text);
        }

        static bool IsTextAllowed(string text)
        {
            // The pattern matches any character that is not an ASCII digit, so one match anywhere
            // rejects the whole string. An empty string has no match and is allowed.
            Regex regex = new Regex("[^0-9]"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Returns one value line for the .reg file, or "" when no line should be written. Double
        /// quotes are removed from every value first. For REG_DWORD the value must parse as an
        /// unsigned 32-bit integer and is written as 8 hex digits, so "8080" becomes
        /// "proxy_port"=dword:00001f90. An empty, negative or non-numeric port returns "".
        /// </summary>
        private string WriteRegistryKey(string registryName, string regKey, string dataValue)
        {
            var value = (dataValue ?? "").Replace("\"", "");

            if (regKey == "REG_DWORD")
            {
                uint number;
                if (!uint.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    return "";
                return "\"" + registryName + "\"=dword:" + number.ToString("x8", CultureInfo.InvariantCulture);
            }

            // String values lose CR and LF, which would split the line, and backslashes are
            // doubled because .reg string syntax treats a backslash as an escape. C:\tmp is
            // written as "C:\\tmp".
            value = value.Replace("\r", "").Replace("\n", "").Replace("\\", "\\\\");
            return "\"" + registryName + "\"=\"" + value + "\"";
        }

        private string SetProxyType()
        {
            // Check if drop-down box selection has a captured type.
            var typeItem = cbProxyType.SelectedItem as ComboBoxItem;

            // With nothing selected no proxy_type line is written, so the value already in the
            // registry is left alone.
            if (typeItem == null) return "";

            var regName = "proxy_type";
            var regKeyType = "REG_DWORD";
            var regLocation = "";

            try
            {
                // The item's x:Name picks the DWORD stored: pnone 0, phttps 1, psocks5 2. An item
                // with any other name leaves regLocation empty, so no line is written.
                if (typeItem.Name.Equals("pnone"))
                    regLocation = WriteRegistryKey(regName, regKeyType, "0");
                else if (typeItem.Name.Equals("phttps"))
                    regLocation = WriteRegistryKey(regName, regKeyType, "1");
                else if (typeItem.Name.Equals("psocks5"))
                    regLocation = WriteRegistryKey(regName, regKeyType, "2");
            }
            catch (NullReferenceException)
            {
                //All types are None. Thus, check returns nullpointerexception.
            }

            return regLocation;
        }

        private string SetProxyAddress()
        {
            // Check if the the user has entered an address input.
            var userAddress = txtBoxAddress;

            // Each of the four field helpers follows the same pattern and returns "" when its text
            // box is absent. SaveRegistryValues then skips the empty line.
            if (userAddress == null) return "";

            // Write to the registry the entered user parameter.
            string regName = "proxy_address";
            string regKeyType = "REG_SZ";
            string regLocation = "";

            try
            {
                regLocation = WriteRegistryKey(regName, regKeyType, userAddress.Text);
            }
            catch (NullReferenceException)
            {
                //Extra catch since compiler possibly check.
            }

            return regLocation;
        }

        private string SetProxyPort()
        {
            // Check if the the user has entered a port input.
            var userPort = txtBoxPort;

            if (userPort == null) return "";

            // Write to the registry the entered user parameter.
            var regName = "proxy_port";
            var regKeyType = "REG_DWORD";
            var regLocation = "";

            try
            {
                regLocation = WriteRegistryKey(regName, regKeyType, userPort.Text);
            }
            catch (NullReferenceException)
            {
                //Extra catch since compiler possibly check.
            }

            return regLocation;
        }

        private string SetProxyUser()
        {
            // Check if the the user has entered a user name input.
            var userName = txtBoxUsername;

            if (userName == null) return "";

            // Write to the registry the entered user parameter.
            var regName = "proxy_user";
            var regKeyType = "REG_SZ";
            var regLocation = "";

            try
            {
                regLocation = WriteRegistryKey(regName, regKeyType, userName.Text);
            }
            catch (NullReferenceException)
            {
                //Extra catch since compiler possibly check.
            }
            return regLocation;
        }

        private string SetProxyPassword()
        {
            // Check if the the user has entered a password input.
            var userPassword = txtBoxPassword;

            if (userPassword == null) return "";

            // Write to the registry the entered user parameter.
            var regName = "proxy_password";
            var regKeyType = "REG_SZ";
            var regLocation = "";

            try
            {
                regLocation = WriteRegistryKey(regName, regKeyType, userPassword.Text);
            }
            catch (NullReferenceException)
            {
                //Extra catch since compiler possibly check.
            }

            return regLocation;
        }

        /// <summary>
        /// Collects the five value lines in a fixed order and writes them under one key section.
        /// They are imported together, so one elevation prompt covers every value.
        /// </summary>
        private void SaveRegistryValues()
        {
            var commands = new List<string>();
            commands.Add(SetProxyType());
            commands.Add(SetProxyAddress());
            commands.Add(SetProxyPort());
            commands.Add(SetProxyUser());
            commands.Add(SetProxyPassword());

            var regFile = new StringBuilder();
            // This header marks the regedit version 5 format, which is stored as UTF-16. That is
            // why the file is written with Encoding.Unicode.
            regFile.AppendLine("Windows Registry Editor Version 5.00");
            regFile.AppendLine();
            regFile.AppendLine(@"[HKEY_LOCAL_MACHINE\Software\lannofen\Server]");
            foreach (var cmd in commands)
            {
                if (!string.IsNullOrEmpty(cmd))
                {
                    regFile.AppendLine(cmd);
                }
            }

            // A random file name in the temp folder keeps two saves from overwriting each other's
            // file before import.
            var regFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".reg");
            File.WriteAllText(regFilePath, regFile.ToString(), Encoding.Unicode);

            // The runas verb only works through the shell, so UseShellExecute must be true.
            // /reg:32 makes reg.exe write to the 32-bit registry view.
            var proxy = new Process
            {
                EnableRaisingEvents = true,
                StartInfo =
                {
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Verb = "runas",
                    FileName = "reg.exe",
                    Arguments = "import \"" + regFilePath + "\" /reg:32"
                }
            };
            // Exited only fires because EnableRaisingEvents is set. The temp file is deleted and
            // the process disposed once the import finishes.
            proxy.Exited += (s, e) =>
            {
                DeleteFileQuietly(regFilePath);
                proxy.Dispose();
            };
            try
            {
                proxy.Start();
            }
            catch (Exception ex)
            {
                // If the process never started, Exited will not fire, so the file and process are
                // cleaned up here before the error is either ignored or rethrown.
                DeleteFileQuietly(regFilePath);
                proxy.Dispose();
                // ERROR_CANCELLED: the user declined the elevation prompt; the settings stay saved.
                if (ex is System.ComponentModel.Win32Exception win32 && win32.NativeErrorCode == 1223) return;
                throw;
            }
        }

        /// <summary>
        /// Failing to delete the temp file is ignored, so cleanup never turns a finished save into
        /// an error.
        /// </summary>
        private static void DeleteFileQuietly(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// The selected item's Name is used directly as a culture name such as "en" or "de". A name
        /// .NET does not recognise makes the CultureInfo constructor throw.
        /// </summary>
        private void ChangeLanguage()
        {
            // Check if the the user has entered an language input.
            var langItem = cbLang.SelectedItem as ComboBoxItem;
            if (langItem == null) return;

            var langCode = langItem.Name;

            // Only the current thread's UI culture changes. The same culture is kept in the public
            // language field.
            language = Thread.CurrentThread.CurrentUICulture = new CultureInfo(langCode);

            // Save the language to the settings.
            Settings.Default.storedCulture = langCode;
        }

        /// <summary>
        /// "None" for no selection matches what loadSettings can put back into the proxy type box.
        /// </summary>
        private string getProxyType()
        {
            var typeItem = cbProxyType.SelectedItem as ComboBoxItem;

            if (typeItem == null)
                return "None";

            return typeItem.Content.ToString();
        }

        /// <summary>
        /// Settings.Default.Save() also persists the storedCulture set just before by
        /// ChangeLanguage. The settings are therefore saved even if the registry import below
        /// throws or is cancelled.
        /// </summary>
        private void SaveChanges()
        {
            Settings.Default.proxyType = getProxyType();
            Settings.Default.serverAddress = txtBoxAddress.Text;
            Settings.Default.serverPort = txtBoxPort.Text;
            Settings.Default.proxyUsername = txtBoxUsername.Text;
            Settings.Default.proxyPassword = txtBoxPassword.Text;
            Settings.Default.Save();

            SaveRegistryValues();
        }

        // EVENT HANDLERS
        private void SaveOptions_Click(object sender, RoutedEventArgs e)
        {
            // ChangeLanguage must run before SaveChanges, or the new storedCulture would not be
            // included in that Save call.
            ChangeLanguage();
            SaveChanges();
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
