using System;

namespace Alvavex.UI
{
    /// <summary>
    /// The password behind a CustomPasswordBox. PasswordChanged tells the box when the password is
    /// set from code.
    /// </summary>
    public class SecuredPassword
    {
        private string InternalPassword = "";

        public event EventHandler PasswordChanged;

        public string Password
        {
            get { return InternalPassword; }
            set
            {
                InternalPassword = value ?? "";
                PasswordChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
