using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace com.evritra.writeanywhere.view
{
    /// <summary>
    /// Runs the feature tips: a small window for each, shown in turn beside the part of the program
    /// it tells of (in the middle of the screen when that is not showing). A tip's button goes on to
    /// the next; closing a tip, or Hide, ends the run as force-closed.
    /// </summary>
    public static class OnBoardingManager
    {
        private class Tip
        {
            public FrameworkElement Target;
            public string Text;
        }

        private class LaunchCommand : ICommand
        {
            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return !IsRunning;
            }

            public void Execute(object parameter)
            {
                Begin();
                try
                {
                    LaunchAllTips(parameter as Window ?? Application.Current.MainWindow);
                }
                finally
                {
                    End();
                }
            }
        }

        // In the order the features came, the newest last.
        private static readonly List<Tip> s_tips = new List<Tip>();
        private static Window s_shownTip;

        public static bool IsRunning { get; private set; }

        /// <summary>
        /// Whether the last run was ended before its last tip.
        /// </summary>
        public static bool ForceClosed { get; private set; }

        /// <summary>
        /// Shows all tips, owned by the window given as the parameter; it can run while no run is on.
        /// </summary>
        public static readonly ICommand LaunchOnboardingComm = new LaunchCommand();

        public static void Begin()
        {
            IsRunning = true;
            ForceClosed = false;
        }

        public static void End()
        {
            IsRunning = false;
        }

        public static void Hide()
        {
            ForceClosed = true;
            if (s_shownTip != null)
            {
                s_shownTip.Close();
            }
        }

        public static void CreateTips(Window settingsWindow, FrameworkElement penMenu)
        {
            s_tips.Clear();
            s_tips.Add(new Tip { Target = penMenu, Text = "The pen menu sets the pen's colour and thickness, and holds the eraser." });
            s_tips.Add(new Tip { Target = settingsWindow, Text = "Settings choose the writing language, how ink becomes text, and more." });
        }

        public static void LaunchAllTips(Window owner)
        {
            Show(owner, s_tips);
        }

        public static void LaunchLatestTips(Window owner)
        {
            Show(owner, s_tips.GetRange(Math.Max(0, s_tips.Count - 1), Math.Min(1, s_tips.Count)));
        }

        private static void Show(Window owner, List<Tip> tips)
        {
            for (int i = 0; i < tips.Count && !ForceClosed; i++)
            {
                Button next = new Button { Content = i < tips.Count - 1 ? "Next" : "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(12), HorizontalAlignment = HorizontalAlignment.Right };
                StackPanel panel = new StackPanel();
                panel.Children.Add(new TextBlock { Text = tips[i].Text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12, 12, 12, 0) });
                panel.Children.Add(next);
                Window tip = new Window { Content = panel, Title = "WRITEit", Width = 320, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize, WindowStyle = WindowStyle.ToolWindow, ShowInTaskbar = false, Topmost = true };
                if (owner != null && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
                {
                    tip.Owner = owner;
                }
                FrameworkElement target = tips[i].Target;
                PresentationSource source = target != null && target.IsVisible ? PresentationSource.FromVisual(target) : null;
                if (source != null)
                {
                    Point right = source.CompositionTarget.TransformFromDevice.Transform(target.PointToScreen(new Point(target.ActualWidth, 0)));
                    tip.Left = right.X + 20;
                    tip.Top = right.Y;
                }
                else
                {
                    tip.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                next.Click += (sender, e) => tip.DialogResult = true;

                s_shownTip = tip;
                bool? result = tip.ShowDialog();
                s_shownTip = null;
                if (result != true)
                {
                    ForceClosed = true;
                }
            }
        }
    }
}
