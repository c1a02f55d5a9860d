// Stand-in for Microsoft.Alm.Authentication.Credential and Microsoft.Alm.Cli.DialogFunctions (Git
// Credential Manager for Windows), which are not served: the prompts show Windows' own credential
// dialog (credui) and hand back what the user typed, or null when the dialog is cancelled.
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Alm.Authentication;

namespace Microsoft.Alm.Authentication
{
    public class Credential
    {
        public Credential(string username, string password)
        {
            Username = username ?? string.Empty;
            Password = password ?? string.Empty;
        }

        public string Username { get; }

        public string Password { get; }
    }
}

namespace Microsoft.Alm.Cli
{
    public static class DialogFunctions
    {
        private const int CREDUIWIN_GENERIC = 0x1;
        private const int ERROR_CANCELLED = 1223;

        public static Credential CredentialPrompt(string title, string message) => Prompt(title, message, null);

        public static Credential PasswordPrompt(string title, string message, string username) => Prompt(title, message, username ?? string.Empty);

        private static Credential Prompt(string title, string message, string username)
        {
            var info = new CREDUI_INFO { pszCaptionText = title, pszMessageText = message };
            info.cbSize = Marshal.SizeOf(info);
            IntPtr inBuffer = IntPtr.Zero;
            int inSize = 0;
            try
            {
                if (username != null)
                {
                    // The known user name is packed into the dialog's input, so only the password is asked for.
                    CredPackAuthenticationBuffer(0, username, string.Empty, IntPtr.Zero, ref inSize);
                    inBuffer = Marshal.AllocCoTaskMem(inSize);
                    if (!CredPackAuthenticationBuffer(0, username, string.Empty, inBuffer, ref inSize))
                        throw new InvalidOperationException("Unable to pack credentials: " + Marshal.GetLastWin32Error());
                }
                uint package = 0;
                bool save = false;
                int result = CredUIPromptForWindowsCredentials(ref info, 0, ref package, inBuffer, (uint)inSize, out var outBuffer, out var outSize, ref save, CREDUIWIN_GENERIC);
                if (result == ERROR_CANCELLED) return null;
                if (result != 0) throw new InvalidOperationException("Credential prompt failed: " + result);
                try
                {
                    int userLength = 514, domainLength = 338, passwordLength = 514;
                    var user = new StringBuilder(userLength);
                    var domain = new StringBuilder(domainLength);
                    var password = new StringBuilder(passwordLength);
                    if (!CredUnPackAuthenticationBuffer(0, outBuffer, outSize, user, ref userLength, domain, ref domainLength, password, ref passwordLength))
                        throw new InvalidOperationException("Unable to read credentials: " + Marshal.GetLastWin32Error());
                    return new Credential(user.ToString(), password.ToString());
                }
                finally
                {
                    Marshal.Copy(new byte[outSize], 0, outBuffer, (int)outSize);
                    Marshal.FreeCoTaskMem(outBuffer);
                }
            }
            finally
            {
                if (inBuffer != IntPtr.Zero) Marshal.FreeCoTaskMem(inBuffer);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDUI_INFO
        {
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }

        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        private static extern int CredUIPromptForWindowsCredentials(ref CREDUI_INFO info, int authError, ref uint authPackage,
            IntPtr inAuthBuffer, uint inAuthBufferSize, out IntPtr outAuthBuffer, out uint outAuthBufferSize, ref bool save, int flags);

        [DllImport("credui.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredPackAuthenticationBuffer(int flags, string userName, string password, IntPtr packedCredentials, ref int packedCredentialsSize);

        [DllImport("credui.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredUnPackAuthenticationBuffer(int flags, IntPtr authBuffer, uint authBufferSize, StringBuilder userName,
            ref int maxUserName, StringBuilder domainName, ref int maxDomainName, StringBuilder password, ref int maxPassword);
    }
}
