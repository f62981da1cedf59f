using System.Text.RegularExpressions;

namespace Talderia.Dorsavan.Main
{
    /// <summary>
    /// The password dialog's e-mail check, which the licence dialogs use too.
    /// </summary>
    public partial class SetPasswordWindow
    {
        public static bool IsValidEmail(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
