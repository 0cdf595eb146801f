/*
 * Checks a Windows user name and password by calling LogonUser, then closes any returned token at
 * once so only success or failure is kept. On failure it throws SecurityException with the system
 * text for the last Win32 error, which GetErrorMessage obtains from FormatMessage.
 */
using System;
using System.Runtime.InteropServices;

namespace Evvilix.Sys.Lib.Security
{
    /// <summary>
    /// 安全相关基础类
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// 使用特定的类型验证登录的方法
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool LogonUser(String lpszUserName, String lpszDomain, String lpszPassword, Int32 dwLogonType, Int32 dwLogonProvider, ref IntPtr phToken);

        /// <summary>
        /// Used only to release the logon token.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static unsafe extern int FormatMessage(
            int dwFlags,
            ref IntPtr lpSource,
            int dwMessageId,
            int dwLanguageId,
            ref String lpBuffer,
            int nSize,
            IntPtr* Arguments);

        /// <summary>
        /// 验证登录
        /// </summary>
        public static bool VerifyLogon(
            string userName,
            string domain,
            string password,
            SecurityLogonType logonType,
            SecurityLogonProvider logonProvider)
        {
            // The token is closed whether or not logon succeeded, because no caller receives it.
            IntPtr tokenHandle = IntPtr.Zero;
            bool returnValue = LogonUser(userName, domain, password, (int)logonType, (int)logonProvider, ref tokenHandle);
            if (tokenHandle != IntPtr.Zero)
            {
                CloseHandle(tokenHandle);
            }
            if (!returnValue)
            {
                // Never returns false: success returns true and failure throws.
                throw new SecurityException("Login failed. " + GetErrorMessage(Marshal.GetLastWin32Error()));
            }
            return true;
        }

        /// <summary>
        /// Has FormatMessage write the system text for errorCode into buffer; a return of zero
        /// means no text was produced, which becomes another SecurityException.
        /// </summary>
        private static unsafe string GetErrorMessage(int errorCode)
        {
            string buffer = string.Empty;
            IntPtr wzSource = new IntPtr();
            IntPtr arguments = new IntPtr();
            int num = FormatMessage(0x100 | 0x1000 | 0x200, ref wzSource, errorCode, 0, ref buffer, 0xff, &arguments);
            if (num == 0)
            {
                throw new SecurityException("Failed to format message for error code " + errorCode + ". ");
            }
            return buffer;
        }
    }
}
