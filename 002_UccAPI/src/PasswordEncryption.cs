using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace UcClient
{
    /// <summary>
    /// The user's password: kept in SecureStrings, stored protected for the Windows user (DPAPI,
    /// ProtectedData), and turned into the secrets the servers check.
    ///
    /// REST login (POST /login with the Login object of GET /login, whose Nonce the server made):
    ///   internal login:  Secret = loginId + ":" + hex(HMAC-SHA256(key = UTF-8(password),
    ///                                                 data = UTF-8(nonce + ":" + loginId)))
    ///   Active Directory: Secret = loginId + ":" + Base64(UTF-8(password))  (the server needs the
    ///                    password itself to bind to the directory; TLS protects it)
    ///   hex is lower case; the login ID is everything before the last ':'. The server looks the user
    ///   up by it, computes the same value from the stored password and the nonce it issued (valid
    ///   for one login), and compares.
    /// XMPP login (the password given to the chat server):
    ///   internal login:  hex(SHA-256(UTF-8(loginId + ":" + password))), lower case, so the chat
    ///                    server never holds the password itself; its accounts are made with this value
    ///   Active Directory: the password itself (the chat server checks it against the directory)
    /// </summary>
    public static class PasswordEncryption
    {
        /// <summary>
        /// Binds protected passwords to this use, so another program of the same user does not
        /// unprotect them by accident.
        /// </summary>
        private static readonly byte[] ProtectionEntropy = Encoding.UTF8.GetBytes("UcClient.PasswordEncryption");

        public static SecureString StringToSecureString(string text)
        {
            var secureString = new SecureString();
            foreach (var c in text ?? string.Empty)
            {
                secureString.AppendChar(c);
            }
            secureString.MakeReadOnly();
            return secureString;
        }

        /// <summary>
        /// The plain text of a SecureString (empty for null); callers drop it as soon as they can.
        /// </summary>
        internal static string SecureStringToString(SecureString secureString)
        {
            if (secureString == null || secureString.Length == 0)
            {
                return string.Empty;
            }
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        /// <summary>
        /// Same text? Compared in constant time. Two nulls count as equal.
        /// </summary>
        public static bool AreSeucreStringsEqual(SecureString first, SecureString second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            var a = SecureStringToString(first);
            var b = SecureStringToString(second);
            var difference = a.Length ^ b.Length;
            for (var i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                difference |= a[i] ^ b[i];
            }
            return difference == 0;
        }

        /// <summary>
        /// The Secret of the REST login object (see the class comment).
        /// </summary>
        public static string GetRestSecret(string loginId, string nonce, SecureString securePassword, bool isActiveDirectoryLogin)
        {
            loginId = loginId ?? string.Empty;
            var password = Encoding.UTF8.GetBytes(SecureStringToString(securePassword));
            try
            {
                if (isActiveDirectoryLogin)
                {
                    return loginId + ":" + Convert.ToBase64String(password);
                }
                using (var hmac = new HMACSHA256(password))
                {
                    return loginId + ":" + ToHex(hmac.ComputeHash(Encoding.UTF8.GetBytes((nonce ?? string.Empty) + ":" + loginId)));
                }
            }
            finally
            {
                Array.Clear(password, 0, password.Length);
            }
        }

        /// <summary>
        /// The password for the chat server (see the class comment).
        /// </summary>
        public static string GetXmppSecret(string loginId, SecureString securePassword, bool isActiveDirectoryLogin)
        {
            var password = SecureStringToString(securePassword);
            if (isActiveDirectoryLogin)
            {
                return password;
            }
            using (var sha256 = SHA256.Create())
            {
                return ToHex(sha256.ComputeHash(Encoding.UTF8.GetBytes((loginId ?? string.Empty) + ":" + password)));
            }
        }

        /// <summary>
        /// The password protected for the current Windows user, as Base64 for the settings file.
        /// </summary>
        public static string ProctectSecureString(SecureString securePassword)
        {
            var plain = Encoding.UTF8.GetBytes(SecureStringToString(securePassword));
            try
            {
                return Convert.ToBase64String(ProtectedData.Protect(plain, ProtectionEntropy, DataProtectionScope.CurrentUser));
            }
            finally
            {
                Array.Clear(plain, 0, plain.Length);
            }
        }

        /// <summary>
        /// Reverses ProctectSecureString; an empty string gives an empty SecureString.
        /// </summary>
        public static SecureString UnProtectToSecureString(string protectedPassword)
        {
            if (string.IsNullOrEmpty(protectedPassword))
            {
                return StringToSecureString(string.Empty);
            }
            var plain = ProtectedData.Unprotect(Convert.FromBase64String(protectedPassword), ProtectionEntropy, DataProtectionScope.CurrentUser);
            try
            {
                return StringToSecureString(Encoding.UTF8.GetString(plain));
            }
            finally
            {
                Array.Clear(plain, 0, plain.Length);
            }
        }

        /// <summary>
        /// A password of the old, unprotected form: Base64 of its UTF-8 bytes. Text that is no
        /// Base64 is taken as the password itself.
        /// </summary>
        public static string Decrypt(string encryptedPassword)
        {
            if (string.IsNullOrEmpty(encryptedPassword))
            {
                return string.Empty;
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(encryptedPassword));
            }
            catch (FormatException)
            {
                return encryptedPassword;
            }
        }

        /// <summary>
        /// Does protecting and unprotecting work for this user? It fails e.g. where the domain
        /// gives DPAPI no master key.
        /// </summary>
        public static bool IsMicrosoftCredentialManagerWorkingCorrectly()
        {
            try
            {
                const string probe = "probe";
                return SecureStringToString(UnProtectToSecureString(ProctectSecureString(StringToSecureString(probe)))) == probe;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Is the registry value of Microsoft's KB 3000850 workaround (DPAPI without a domain
        /// controller) set?
        /// </summary>
        public static bool IsWorkaroundForMicrosoftKb3000850Installed()
        {
            try
            {
                var value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography\Protect\Providers\df9d8cd0-1501-11d1-8c7a-00c04fc297eb", "ProtectionPolicy", null);
                return value is int policy && policy == 1;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static string ToHex(byte[] bytes)
        {
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
