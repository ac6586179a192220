// Stand-in for MahApps.Metro's dialog manager (the real library is not served here):
// plain WPF windows ask for a password or show a message, so the client's calls work.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public class LoginDialogSettings
    {
        public bool ShouldHideUsername { get; set; }
        public string AffirmativeButtonText { get; set; } = "OK";
        public bool EnablePasswordPreview { get; set; }
        public string PasswordWatermark { get; set; }
        public Visibility NegativeButtonVisibility { get; set; } = Visibility.Collapsed;
        public string NegativeButtonText { get; set; } = "Cancel";
    }

    public class LoginDialogData
    {
        public string Username { get; internal set; }
        public string Password { get; internal set; }
    }

    public static class DialogManager
    {
        /// <summary>
        /// Asks for a password in a modal window; null when the negative button or the close box
        /// ends it.
        /// </summary>
        public static Task<LoginDialogData> ShowLoginAsync(MetroWindow window, string title, string message, LoginDialogSettings settings = null)
        {
            settings = settings ?? new LoginDialogSettings();
            var Dialog = NewDialog(window, title, message);
            var Panel = (StackPanel)Dialog.Content;
            var UserBox = new TextBox { Margin = new Thickness(0, 0, 0, 5) };
            var PasswordField = new PasswordBox { Margin = new Thickness(0, 0, 0, 10) };
            if (!settings.ShouldHideUsername)
                Panel.Children.Add(UserBox);
            Panel.Children.Add(PasswordField);
            // Unlike MahApps, which shows the dialog inside the window and returns a pending task,
            // this stub blocks in ShowDialog and returns a completed task; EnablePasswordPreview
            // and PasswordWatermark are ignored.
            bool? Answer = ShowButtons(Dialog, settings.AffirmativeButtonText, settings.NegativeButtonVisibility == Visibility.Visible ? settings.NegativeButtonText : null);
            LoginDialogData Result = Answer == true ? new LoginDialogData { Username = UserBox.Text, Password = PasswordField.Password } : null;
            return Task.FromResult(Result);
        }

        public static Task ShowMessageAsync(MetroWindow window, string title, string message)
        {
            ShowButtons(NewDialog(window, title, message), "OK", null);
            return Task.FromResult(0);
        }

        private static Window NewDialog(Window owner, string title, string message)
        {
            var Panel = new StackPanel { Margin = new Thickness(10) };
            Panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) });
            return new Window
            {
                Title = title,
                Content = Panel,
                Owner = owner != null && owner.IsLoaded ? owner : null,
                SizeToContent = SizeToContent.WidthAndHeight,
                MinWidth = 300,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
        }

        private static bool? ShowButtons(Window Dialog, string Affirmative, string Negative)
        {
            var Buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            var Ok = new Button { Content = Affirmative, MinWidth = 80, IsDefault = true };
            Ok.Click += (s, e) => Dialog.DialogResult = true;
            Buttons.Children.Add(Ok);
            if (Negative != null)
            {
                var Cancel = new Button { Content = Negative, MinWidth = 80, IsCancel = true, Margin = new Thickness(5, 0, 0, 0) };
                Buttons.Children.Add(Cancel);
            }
            ((StackPanel)Dialog.Content).Children.Add(Buttons);
            return Dialog.ShowDialog();
        }
    }
}
