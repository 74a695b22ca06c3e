using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DravoNia.Utility;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// The splash window: the splash panel, an optional message and, for prompts, two buttons.
    /// Closing raises CloseEvent first; a handler may cancel it (the start-up keeps the splash
    /// until the main window is shown).
    /// </summary>
    public class SplashForm : Form
    {
        private static readonly LogMessenger Msg = new LogMessenger("SplashForm");
        private static SplashForm instance;

        private Label messageLabel;
        private FlowLayoutPanel buttonPanel;
        private Button button1;
        private Button button2;
        private Timer closeTimer;

        /// <summary>
        /// Raised before the splash closes; setting Cancel keeps it open.
        /// </summary>
        public event CancelEventHandler CloseEvent;

        /// <summary>
        /// The splash window, created again after it was closed.
        /// </summary>
        public static SplashForm Instance
        {
            get
            {
                if (instance == null || instance.IsDisposed)
                    instance = new SplashForm();
                return instance;
            }
        }

        public SplashForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            BackColor = Color.White;
            Text = GlobalInfo.ProductName;

            Control panel = null;
            try
            {
                panel = new CellQuantSplashPanel();
            }
            catch (Exception x)
            {
                Msg.Debug("Splash panel not available: {0}", x.Message);
            }

            messageLabel = new Label();
            messageLabel.Dock = DockStyle.Top;
            messageLabel.AutoSize = false;
            messageLabel.Height = 60;
            messageLabel.TextAlign = ContentAlignment.MiddleCenter;
            messageLabel.Visible = false;

            button1 = new Button();
            button2 = new Button();
            buttonPanel = new FlowLayoutPanel();
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonPanel.Height = 36;
            buttonPanel.Controls.Add(button2);
            buttonPanel.Controls.Add(button1);
            buttonPanel.Visible = false;

            closeTimer = new Timer();
            closeTimer.Tick += (s, e) => { closeTimer.Stop(); Close(); };

            int width = 685, height = 0;
            if (panel != null)
            {
                panel.Dock = DockStyle.Top;
                width = panel.Width;
                height = panel.Height;
                Controls.Add(panel);
            }
            Controls.Add(messageLabel);
            Controls.Add(buttonPanel);
            messageLabel.BringToFront();
            ClientSize = new Size(width, Math.Max(height, 100) + messageLabel.Height + buttonPanel.Height);
        }

        /// <summary>
        /// Shows the splash with an optional message; it closes itself after duration ms (never
        /// when negative). A modal splash returns once it is closed.
        /// </summary>
        public void ShowSplash(string message, int duration, bool topMost, bool modal)
        {
            SetMessage(message);
            buttonPanel.Visible = false;
            TopMost = topMost;

            closeTimer.Stop();
            if (duration > 0)
            {
                closeTimer.Interval = duration;
                closeTimer.Start();
            }

            if (modal)
            {
                if (Visible)
                    Hide();
                ShowDialog();
            }
            else
            {
                Show();
                Refresh();
            }
        }

        /// <summary>
        /// Shows the message with two buttons and waits for the choice; closing the window any
        /// other way gives the second result.
        /// </summary>
        public DialogResult ShowSplashPrompt(string message, DialogResult result1, DialogResult result2,
            string text1, string text2, bool topMost)
        {
            closeTimer.Stop();
            SetMessage(message);
            button1.Text = text1;
            button1.DialogResult = result1;
            button2.Text = text2;
            button2.DialogResult = result2;
            buttonPanel.Visible = true;
            TopMost = topMost;

            if (Visible)
                Hide();
            DialogResult result = ShowDialog();
            buttonPanel.Visible = false;
            return result == result1 ? result1 : result2;
        }

        /// <summary>
        /// Hides the splash without closing it.
        /// </summary>
        public void HideSplash()
        {
            closeTimer.Stop();
            Hide();
        }

        private void SetMessage(string message)
        {
            messageLabel.Text = message ?? string.Empty;
            messageLabel.Visible = !string.IsNullOrEmpty(message);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            CancelEventHandler handler = CloseEvent;
            if (handler != null)
            {
                CancelEventArgs args = new CancelEventArgs();
                handler(this, args);
                if (args.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                closeTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
