using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// A message with a header, lines of text and links, and Yes/No/Cancel buttons. An empty No
    /// text leaves No out; Cancel and "do not show again" are shown on request.
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        /// <summary>Raised after a link of the message was opened.</summary>
        public event Action OnHyperlinkClick;

        /// <summary>Closing the window without a button answers Cancel.</summary>
        private MessageBoxResult _result = MessageBoxResult.Cancel;

        public CustomMessageBox(Window owner, string header, string message, string yesText, string noText,
            bool showDoNotShowAgain, bool showCancel)
            : this(owner, header, new List<CustomMessageBase> { new CustomMessage { Text = message } }, yesText, noText,
                  showDoNotShowAgain, showCancel)
        {
        }

        public CustomMessageBox(Window owner, string header, List<CustomMessageBase> messages, string yesText, string noText,
            bool showDoNotShowAgain, bool showCancel)
        {
            InitializeComponent();
            // Only a window that has been shown can own another.
            if (owner != null && owner.IsLoaded)
            {
                Owner = owner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            Title = HeaderText.Text = header;
            foreach (CustomMessageBase message in messages)
            {
                TextBlock line = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) };
                MultiCustomMessage multi = message as MultiCustomMessage;
                foreach (CustomMessageBase part in multi != null ? multi.Parts : new List<CustomMessageBase> { message })
                {
                    line.Inlines.Add(CreateInline(part));
                }
                MessagePanel.Children.Add(line);
            }
            YesButton.Content = yesText;
            NoButton.Content = noText;
            NoButton.Visibility = string.IsNullOrEmpty(noText) ? Visibility.Collapsed : Visibility.Visible;
            DoNotShowAgain.Visibility = showDoNotShowAgain ? Visibility.Visible : Visibility.Collapsed;
            CancelButton.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool DoNotShowChecked
        {
            get { return DoNotShowAgain.IsChecked == true; }
        }

        /// <summary>For the tutorial prompt: in the middle of the screen, above other windows and in the taskbar.</summary>
        public void SetTutorialPresentationMode()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            ShowInTaskbar = true;
        }

        /// <summary>Modal, it waits for the answer and returns it; else it returns Cancel at once.</summary>
        public MessageBoxResult ShowMessage(bool modal)
        {
            if (modal)
            {
                ShowDialog();
            }
            else
            {
                Show();
            }
            return _result;
        }

        private Inline CreateInline(CustomMessageBase part)
        {
            if (!(part is CustomLink))
            {
                return new Run(part.Text);
            }
            Hyperlink link = new Hyperlink(new Run(part.Text));
            link.Click += (sender, e) =>
            {
                Process.Start(part.Text);
                Action onHyperlinkClick = OnHyperlinkClick;
                if (onHyperlinkClick != null)
                {
                    onHyperlinkClick();
                }
            };
            return link;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            Answer(MessageBoxResult.Yes);
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Answer(MessageBoxResult.No);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Answer(MessageBoxResult.Cancel);
        }

        private void Answer(MessageBoxResult result)
        {
            _result = result;
            Close();
        }
    }
}
