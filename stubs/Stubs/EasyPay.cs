// Stand-in for EasyPay, the account and VIP purchase service (sign-in and billing), which can't
// be had here. There is no account server: signing in takes the current Windows user at once.
// Billing answers unpaid: the account is never VIP and nothing is ever purchased.
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EasyPay
{
    /// <summary>
    /// The callers name the signed-in state Login, Online and Logged: one value.
    /// </summary>
    public enum LoginStatus
    {
        Logout,
        Login,
        Online = Login,
        Logged = Login
    }

    public enum PrivilegeStatus
    {
        NotVIP
    }

    public class User
    {
        public User(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; }

        public bool IsVIP => false;
    }

    public class UserAccountHelper
    {
        public static UserAccountHelper DefaultAccount { get; } = new UserAccountHelper();

        public event Action<LoginStatus> CurrentLoginStatusChanged;

        public event Action<PrivilegeStatus> CurrentPrivilegeStatusChanged;

#pragma warning disable CS0067 // No purchase can be made, so nothing raises it.
        public event Action<int, string, int, string, string, bool> VipPurchased;
#pragma warning restore CS0067

        public LoginStatus CurrentLoginStatus { get; private set; } = LoginStatus.Logout;

        /// <summary>
        /// Null while signed out.
        /// </summary>
        public User User { get; private set; }

        public void ShowLoginView()
        {
            User = new User(Environment.UserName);
            CurrentLoginStatus = LoginStatus.Login;
            CurrentLoginStatusChanged?.Invoke(CurrentLoginStatus);
            CurrentPrivilegeStatusChanged?.Invoke(PrivilegeStatus.NotVIP);
        }

        /// <summary>
        /// There is no stored account to sign in with, so the account stays signed out.
        /// </summary>
        public Task DefaultUserLoginAsync(bool isAuto)
        {
            return Task.CompletedTask;
        }
    }
}

namespace EasyPay.Tool
{
    public static class EnvironmentHelper
    {
        private const int NoPackage = 15700;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int length, char[] name);

        /// <summary>
        /// True only when the program runs as a packaged (Store) app.
        /// </summary>
        public static bool IsUWPEnvironment
        {
            get
            {
                try
                {
                    int length = 0;
                    return GetCurrentPackageFullName(ref length, null) != NoPackage;
                }
                catch (EntryPointNotFoundException)
                {
                    return false;
                }
            }
        }
    }
}

namespace EasyPay.View
{
    public class BuyVIP : UserControl
    {
        public BuyVIP()
        {
            Content = new TextBlock
            {
                Text = "VIP can't be purchased here: there is no billing service.",
                Margin = new Thickness(24)
            };
        }
    }

    public class UserInfo : UserControl
    {
        public UserInfo()
        {
            Content = new TextBlock
            {
                Text = UserAccountHelper.DefaultAccount.User?.UserName + ": not VIP",
                Margin = new Thickness(24)
            };
        }
    }
}
