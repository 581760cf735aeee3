using System;
using System.Security.Cryptography;
using System.Text;

namespace EVVALOR.Concord.WebSign.plugin
{
    internal static class Extensions
    {
        /// <summary>
        /// Encrypts for the current user (DPAPI), as base64.
        /// </summary>
        public static string UserEncrypt(this string plainText)
        {
            byte[] cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(cipher);
        }

        /// <summary>
        /// Decrypts what <see cref="UserEncrypt"/> made for the current user.
        /// </summary>
        public static string UserDecrypt(this string cipherText)
        {
            byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(cipherText), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plain);
        }

        /// <summary>
        /// True when the WebSign user name and password are set.
        /// </summary>
        public static bool HasCredentials(this Properties.Settings settings)
        {
            return !string.IsNullOrEmpty(settings.CSUsername) && !string.IsNullOrEmpty(settings.CSPassEnc);
        }
    }
}
