using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.evritra.utilities
{
    /// <summary>
    /// The program's notices: a small window at the bottom right of the screen with a title and a
    /// text, which closes by itself after its time (5 s for none). A click on the text raises
    /// OnNotificationMessageClick with the notice's key and link; its close button asks
    /// OnNotificationUserDismissal whether notices are to stop, and on yes they stay off until Reset.
    /// OnNotificationClosed is raised when a notice's window closes, whatever closed it.
    /// </summary>
    public class ToastMaster
    {
        private static ToastMaster _instance = new ToastMaster();

        public static ToastMaster Instance
        {
            get { return _instance; }
        }

        public event Action<string, string> OnNotificationMessageClick;
        public event Func<bool> OnNotificationUserDismissal;
        public event EventHandler OnNotificationClosed;

        private Form _toast;
        private bool _disabled;

        public void Show(int timeout, string title, string key, string text, string link = null)
        {
            if (_disabled)
            {
                return;
            }
            Close();
            Form toast = new Form { FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, TopMost = true, StartPosition = FormStartPosition.Manual, Size = new Size(320, 90), BackColor = SystemColors.Info };
            Label body = new Label { Text = title + Environment.NewLine + text, Dock = DockStyle.Fill, Padding = new Padding(8), Cursor = Cursors.Hand };
            Label close = new Label { Text = "X", Dock = DockStyle.Right, Width = 20, Cursor = Cursors.Hand };
            toast.Controls.Add(body);
            toast.Controls.Add(close);
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            toast.Location = new Point(area.Right - toast.Width - 8, area.Bottom - toast.Height - 8);
            Timer timer = new Timer { Interval = timeout > 0 ? timeout : 5000 };
            timer.Tick += (sender, e) => { if (_toast == toast) Close(); };
            toast.FormClosed += (sender, e) =>
            {
                timer.Dispose();
                EventHandler closed = OnNotificationClosed;
                if (closed != null)
                {
                    closed(this, EventArgs.Empty);
                }
            };
            body.Click += (sender, e) =>
            {
                Close();
                Action<string, string> onNotificationMessageClick = OnNotificationMessageClick;
                if (onNotificationMessageClick != null)
                {
                    onNotificationMessageClick(key, link);
                }
            };
            close.Click += (sender, e) =>
            {
                Close();
                _disabled = OnNotificationUserDismissal != null && OnNotificationUserDismissal();
            };
            _toast = toast;
            toast.Show();
            timer.Start();
        }

        public void Reset()
        {
            Close();
            _disabled = false;
        }

        public void Close()
        {
            Form toast = _toast;
            _toast = null;
            if (toast != null)
            {
                toast.Close();
            }
        }
    }
}
