/*
 * Wraps a WPF PasswordBox and copies text both ways between it and a SecuredPassword object.
 * Typing reaches the object through BoxPasswordChanged. A change to the object, or a different
 * object being assigned, reaches the box through SecuredPasswordChanged. The Updating flag keeps
 * either direction from echoing back into the other.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvavex.UI
{
    /// <summary>
    /// A PasswordBox kept in step with its SecuredPassword both ways. With HidePasswordContent (the
    /// default) a password set from code is kept but not filled into the box, so not even its
    /// length shows; typing replaces it.
    /// </summary>
    public class CustomPasswordBox : UserControl
    {
        private readonly PasswordBox Box = new PasswordBox();
        /// <summary>
        /// True while one side is being written from the other. Each handler checks it first, so
        /// the PasswordChanged event raised by that write is ignored.
        /// </summary>
        private bool Updating = false;

        public CustomPasswordBox()
        {
            Content = Box;
            Box.PasswordChanged += BoxPasswordChanged;
            // Set here rather than as the metadata default, which every box would share.
            SecuredPassword = new SecuredPassword();
        }

        public static readonly DependencyProperty SecuredPasswordProperty = DependencyProperty.Register("SecuredPassword", typeof(SecuredPassword), typeof(CustomPasswordBox),
            new PropertyMetadata(null, SecuredPasswordPropertyChanged));
        public SecuredPassword SecuredPassword
        {
            get { return (SecuredPassword)GetValue(SecuredPasswordProperty); }
            set { SetValue(SecuredPasswordProperty, value); }
        }

        public static readonly DependencyProperty HidePasswordContentProperty = DependencyProperty.Register("HidePasswordContent", typeof(bool), typeof(CustomPasswordBox),
            new PropertyMetadata(true));
        public bool HidePasswordContent
        {
            get { return (bool)GetValue(HidePasswordContentProperty); }
            set { SetValue(HidePasswordContentProperty, value); }
        }

        private static void SecuredPasswordPropertyChanged(DependencyObject Sender, DependencyPropertyChangedEventArgs Args)
        {
            CustomPasswordBox PasswordControl = (CustomPasswordBox)Sender;
            // Unhooking the old object stops a replaced SecuredPassword from still writing into
            // this box.
            if (Args.OldValue is SecuredPassword OldPassword)
            {
                OldPassword.PasswordChanged -= PasswordControl.SecuredPasswordChanged;
            }
            if (Args.NewValue is SecuredPassword NewPassword)
            {
                NewPassword.PasswordChanged += PasswordControl.SecuredPasswordChanged;
            }
            // Syncs the box with the new value at once; with no sender or args, it behaves like an
            // ordinary change.
            PasswordControl.SecuredPasswordChanged(null, null);
        }

        private void SecuredPasswordChanged(object Sender, System.EventArgs Args)
        {
            if (!Updating)
            {
                Updating = true;
                // When hidden, the box is cleared. Setting Box.Password raises BoxPasswordChanged,
                // and without the Updating guard that "" would overwrite the stored password.
                Box.Password = HidePasswordContent ? "" : SecuredPassword?.Password ?? "";
                Updating = false;
            }
        }

        private void BoxPasswordChanged(object Sender, RoutedEventArgs Args)
        {
            // A null SecuredPassword leaves typed text only in the box.
            if (!Updating && SecuredPassword != null)
            {
                Updating = true;
                SecuredPassword.Password = Box.Password;
                Updating = false;
            }
        }
    }
}
