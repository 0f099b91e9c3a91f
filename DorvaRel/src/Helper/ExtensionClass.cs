using System;
using System.Runtime.InteropServices;
using System.Security;

namespace DorvaRel.Helper
{
    /// <summary>
    /// Conversions used across the program: passwords to and from SecureString, and text to int.
    /// </summary>
    public static class ExtensionClass
    {
        /// <summary>
        /// Copies text into a read-only SecureString; null gives an empty one.
        /// </summary>
        public static SecureString ConvertToSecureString(this string password)
        {
            var secure = new SecureString();
            foreach (char c in password ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// Reads a SecureString back into plain text; null gives an empty string.
        /// </summary>
        public static string ConvertToUnsecureString(this SecureString securePassword)
        {
            if (securePassword == null)
                return string.Empty;
            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// The whole number the text holds, or 0 when it holds none.
        /// </summary>
        public static int ToInt(this string value)
        {
            int result;
            int.TryParse(value, out result);
            return result;
        }

        /// <summary>
        /// The whole number the object's text holds, or 0 when it holds none.
        /// </summary>
        public static int ToInt(this object value)
        {
            return Convert.ToString(value).ToInt();
        }
    }
}
