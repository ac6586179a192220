/*
 * Shows a message strip that a timer or a mouse press hides. Showing it again first stops the
 * five-second timer, so a new message gets its full time or stays up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Alvavex.UI
{
    /// <summary>
    /// Interaction logic for CustomToast.xaml
    /// </summary>
    public partial class CustomToast : UserControl
    {
        private readonly DispatcherTimer HideTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };

        public CustomToast()
        {
            InitializeComponent();
            HideTimer.Tick += (Sender, Args) => Hide();
        }

        /// <summary>
        /// With AutoHide the toast goes after a few seconds; a click hides it at any time.
        /// </summary>
        public void ShowToast(ToastType Type, string Message, bool AutoHide)
        {
            // Stopping here means an earlier auto-hide cannot cut a new toast short.
            HideTimer.Stop();
            // The background is only set for Success; other values keep whatever background it
            // had.
            if (Type == ToastType.Success)
            {
                ToastBorder.Background = Brushes.ForestGreen;
            }
            ToastMessage.Text = Message;
            Visibility = Visibility.Visible;
            if (AutoHide)
            {
                HideTimer.Start();
            }
        }

        private void Hide()
        {
            HideTimer.Stop();
            Visibility = Visibility.Collapsed;
        }

        private void ToastMouseDown(object sender, MouseButtonEventArgs e)
        {
            Hide();
        }
    }
}
