using FairbrieftClient.UI.Localization;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace FairbrieftClient.UI
{
    /// <summary>
    /// Interaction logic for LoginMask.xaml
    /// </summary>
    public partial class LoginMask : UserControl
    {
        #region Private Data
        
        private SettingsManager Manager = SettingsManager.Instance;
        private bool CanLoginClick = true;

        #endregion Private Data

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public LoginMask()
        {
            InitializeComponent();
        }

        #endregion Constructor

        /// <summary>
        /// Bindable delegate to set property from outside the view shell
        /// </summary>
        public Action LaunchProxySettings
        {
            get { return (Action)GetValue(LaunchProxySettingsProperty); }
            set { SetValue(LaunchProxySettingsProperty, value); }
        }
        public static readonly DependencyProperty LaunchProxySettingsProperty =
            DependencyProperty.Register("LaunchProxySettings", typeof(Action), typeof(LoginMask),
                new UIPropertyMetadata(null));

        #region Private Functions

        /// <summary>
        /// Process login button click and validate user data
        /// </summary>
        private async void LoginClick(object sender, RoutedEventArgs e)
        {
            // Blocks a second login while one is in progress, for example when Enter is pressed
            // again on the default button.
            if (CanLoginClick == false)
            {
                return;
            }

            try
            {
                // Save current settings in case the user does not want them to be saved
                CanLoginClick = false;
                JobsWindowViewModel ViewModel = (JobsWindowViewModel) DataContext;
                // The previous credentials are kept so they can be restored when the login fails.
                string RollbackUsername = Manager.Settings.Username;
                string RollbackPassword = Manager.Settings.Password;
                bool RollbackRemember = Manager.Settings.Remember;

                // Validate user data
                Manager.Settings.Username = TextBoxUsername.Text;
                Manager.Settings.Password = PasswordField.SecuredPassword.Password;
                Manager.Settings.Remember = CheckBoxRemember.IsChecked ?? false;
                TextBoxUsername.IsEnabled = false;
                PasswordField.IsEnabled = false;
                CheckBoxRemember.IsEnabled = false;
                LoginButton.Content = Localization.Manager.Instance.GetLocalizedString("LoginMaskLoginProcessing");

                // Do a real login check anyways
                int Result = await ViewModel.CheckLogin();
                if (ViewModel.ValidLogin == false)
                {
                    QuickLogger.LogInfo($"User failed to log in with: {Manager.Settings.Username}");
                    LoginErrorLabel.Visibility = Visibility.Visible;
                    // Add more context for proxy
                    if (Result == (int)Alvavex.Wrappers.ErrorCode.CURL)
                    {
                        LoginErrorLabel.Text = Localization.Manager.Instance.GetLocalizedString("LoginMaskLoginErrorProxy");
                    }
                    else
                    {
                        LoginErrorLabel.Text = Localization.Manager.Instance.GetLocalizedString("LoginMaskLoginError");
                    }
                    Manager.Settings.Username = RollbackUsername;
                    Manager.Settings.Password = RollbackPassword;
                    Manager.Settings.Remember = RollbackRemember;
                }
                else
                {
                    LoginErrorLabel.Visibility = Visibility.Hidden;
                }
            }
            finally
            {
                // The form is re-enabled in finally, even if CheckLogin throws.
                CanLoginClick = true;
                LoginButton.Content = Localization.Manager.Instance.GetLocalizedString("LoginMaskLogin");
                TextBoxUsername.IsEnabled = true;
                PasswordField.IsEnabled = true;
                CheckBoxRemember.IsEnabled = true;
            }
        }

        /// <summary>
        /// Update login mask on show
        /// </summary>
        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Move the code, I clever me did it to the constructor, but it will
            // not get updated anymore later
            TextBoxUsername.Text = Manager.Settings.Username;
            PasswordField.SecuredPassword.Password = Manager.Settings.Password;
            CheckBoxRemember.IsChecked = Manager.Settings.Remember;
        }

        /// <summary>
        /// Helper function for launching a web page
        /// </summary>
        private void LaunchWeb(string token)
        {
            // Blank tokens are ignored; the token is appended to the redirect address unencoded.
            if (!string.IsNullOrWhiteSpace(token))
            {
                System.Diagnostics.Process.Start("https://update.example/fairbrieft/redirect.php?page=" + token);
            }
        }

        private void PasswordForgotenClick(object sender, RoutedEventArgs e)
        {
            LaunchWeb("password");
        }

        /// <summary>
        /// Launch fairBrieft website
        /// </summary>
        private void LaunchWebsiteClick(object sender, RoutedEventArgs e)
        {
            LaunchWeb("web");
        }

        /// <summary>
        /// Launch the proxy dialog
        /// </summary>
        private void SettingsClick(object sender, RoutedEventArgs e)
        {
            // Does nothing when no action has been bound from outside.
            LaunchProxySettings?.Invoke();
        }

        #endregion Private Functions
    }
}
