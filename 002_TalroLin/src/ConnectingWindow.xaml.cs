/*
 * Shows join progress for one jid and is driven from other threads, so every public method
 * marshals onto the window's Dispatcher before it touches controls. GetWindowHandle returns the
 * native handle and also switches the bar to the solid authenticating state. Retry and reconnect
 * calls put the bar back into its indeterminate fading look, and an OfferSendFailed status shows
 * the failure. Closing never destroys the window: it cancels the pipe for the jid and hides, so
 * the same instance can be shown again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Application = System.Windows.Application;

namespace TalroLin {
    /// <summary>
    /// Interaction logic for ConnectingWindow.xaml
    /// </summary>
    public partial class ConnectingWindow {
        /// <summary>
        /// Null after the parameterless constructor, in which case Cancel uses App.FirstJid.
        /// </summary>
        private readonly string _jid;

        public ConnectingWindow() {
            InitializeComponent();
        }

        public ConnectingWindow(string compName, string jid) {
            _jid = jid;
            InitializeComponent();
            // An empty name keeps the default "Connecting..." text.
            if (string.IsNullOrEmpty(compName)) return;
            ConnectingComputerText.Text = "Connecting to " + compName + "...";
        }

        public IntPtr GetWindowHandle() {
            var handle = IntPtr.Zero;
            // Invoke is synchronous, so handle is set before it is returned; with no Dispatcher,
            // IntPtr.Zero comes back and the authenticating display is not applied.
            Dispatcher?.Invoke(new Action(() => {
                handle = new WindowInteropHelper(this).Handle;
                Authentication();
            }));
            return handle;
        }

        public void FocusWindow() {
            Dispatcher.Invoke(new Action(() => { var unused = IsVisible; }));
        }

        public void ShowWindow() {
            Dispatcher.Invoke(new Action(() => {
                if (!IsVisible) {
                    // A window hidden after a Cancel click is shown again with its button enabled.
                    CancelButton.IsEnabled = true;
                    Show();
                }
            }));
        }

        public void UpdateStatus(PipeStatus status) {
            // Only OfferSendFailed changes the display; an unlisted value throws on the caller's
            // thread.
            switch (status) {
                case PipeStatus.Initializing:
                case PipeStatus.Connecting:
                case PipeStatus.Authenticating:
                case PipeStatus.Connected:
                case PipeStatus.OfferSent:
                case PipeStatus.AnswerTimeout:
                    break;
                case PipeStatus.OfferSendFailed:
                    Dispatcher.Invoke(new Action(SendFailed));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }

        public void ReconnectionAttempt(int attemptNumber) {
            Dispatcher.Invoke(new Action(() => {
                ConnectionAttempt.Text = "Disconnected. Attempting to reconnect...";
                RetryConnection();
            }));
        }

        public void UpdateConnectionAttempt(int attemptNumber) {
            Dispatcher.Invoke(new Action(() => {
                // For example, 2 shows "Connection attempt 2 of 3"; the total of 3 is fixed text.
                ConnectionAttempt.Text = "Connection attempt " + attemptNumber + " of 3";
                RetryConnection();
            }));
        }

        /// <summary>
        /// Makes the outer stops transparent again, which undoes the opaque edges set by
        /// Authentication and restores the fading sweep.
        /// </summary>
        private void RetryConnection() {
            var newColor = ColorConverter.ConvertFromString("#0006BDF2");
            // ConvertFromString returns object, so the null check guards the unboxing cast.
            if (newColor == null) return;
            var color = (Color) newColor;
            GradientStop1.Color = color;
            GradientStop2.Color = color;
            ConnectionProgress.IsIndeterminate = true;
        }

        public void HideWindow() {
            Dispatcher?.Invoke(new Action(Hide));
        }

        private void SendFailed() {
            var newColor = ColorConverter.ConvertFromString("#FF06BDF2");
            if (newColor == null) return;
            var color = (Color) newColor;
            ConnectionAttempt.Text = "Sending connection request failed. Please close and retry connection.";
            ConnectionProgress.IsIndeterminate = false;
            // On the default 0–100 range this draws a short solid bar, against 90 while
            // authenticating.
            ConnectionProgress.Value = 10;
            GradientStop1.Color = color;
            // All four stops become opaque, so the bar is a single flat colour.
            GradientStopMid1.Color = color;
            GradientStopMid2.Color = color;
            GradientStop2.Color = color;
        }

        private void Authentication() {
            var newColor = ColorConverter.ConvertFromString("#FF06BDF2");
            if (newColor == null) return;
            var color = (Color) newColor;
            ConnectionAttempt.Text = "Authenticating...";
            ConnectionProgress.IsIndeterminate = false;
            ConnectionProgress.Value = 90;
            GradientStop1.Color = color;
            GradientStop2.Color = color;
        }

        private void Cancel() {
            var useJid = App.FirstJid;
            if (!string.IsNullOrEmpty(_jid)) useJid = _jid;
            ConnManager.CancelPipe(useJid);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            Cancel();
            // Disables the button so it sends only one cancel; closing the window still sends its
            // own.
            CancelButton.IsEnabled = false;
        }

        protected override void OnClosing(CancelEventArgs e) {
            Cancel();
            // Cancelling the close keeps the window alive for reuse; each close attempt sends
            // another cancel and hides the window.
            e.Cancel = true;
            Hide();
            base.OnClosing(e);
        }
    }
}
