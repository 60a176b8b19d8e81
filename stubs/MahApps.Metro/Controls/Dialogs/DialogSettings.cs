// Stand-in for the MahApps.Metro UI library (own code, not the real library): dialog settings, styles and results.
namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>Settings of a dialog shown in a MetroWindow.</summary>
    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";
        public string NegativeButtonText { get; set; } = "Cancel";
    }

    /// <summary>Settings of the login dialog.</summary>
    public class LoginDialogSettings : MetroDialogSettings
    {
        /// <summary>Shows a button that reveals the password as plain text.</summary>
        public bool EnablePasswordPreview { get; set; }

        /// <summary>Leaves out the user name box; only the password is asked for.</summary>
        public bool ShouldHideUsername { get; set; }

        /// <summary>Hint shown in the empty password box; null for none.</summary>
        public string PasswordWatermark { get; set; } = "Password";
    }

    /// <summary>What the user entered in the login dialog.</summary>
    public class LoginDialogData
    {
        public string Username { get; internal set; }
        public string Password { get; internal set; }
    }

    /// <summary>The buttons of a message dialog.</summary>
    public enum MessageDialogStyle
    {
        Affirmative = 0,
        AffirmativeAndNegative = 1
    }

    /// <summary>The button the user chose in a message dialog; Canceled for Escape.</summary>
    public enum MessageDialogResult
    {
        Canceled = -1,
        Negative = 0,
        Affirmative = 1
    }
}
