// Stand-in for the toast notification control (Mantin.Controls.Wpf.Notification): a small
// borderless window near the lower right corner of the screen that shows a title and a message
// and closes by itself after a few seconds or on a click.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Mantin.Controls.Wpf.Notification
{
    public enum NotificationType
    {
        Information,
        Warning,
        Error,
        Critical
    }

    public class ToastPopUp : Window
    {
        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(5);

        public ToastPopUp(string title, string text, NotificationType notificationType)
        {
            Title = title;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            BorderThickness = new Thickness(1);
            MaxWidth = 400;

            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });
            Content = panel;

            MouseLeftButtonUp += (s, e) => Close();
            ContentRendered += (s, e) =>
            {
                var area = SystemParameters.WorkArea;
                Left = area.Right - ActualWidth - 10;
                Top = area.Bottom - ActualHeight - 10;
            };
            Loaded += (s, e) =>
            {
                var timer = new DispatcherTimer { Interval = ShowTime };
                timer.Tick += (ts, te) =>
                {
                    timer.Stop();
                    Close();
                };
                timer.Start();
            };
        }

        /// <summary>Colour of the title and message text.</summary>
        public Brush FontColor
        {
            get => Foreground;
            set => Foreground = value;
        }
    }
}
