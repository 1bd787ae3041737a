/*
 * Protects saved passwords with the Windows data protection API for the current user and reads
 * them back. It also accepts older values written with DES using encryptKey as key and Keys as IV.
 * Both methods work on Base64 text and swallow every error by returning their input unchanged, so
 * a value that cannot be processed passes through as is. Login stores EncryptDES output in its
 * history file and feeds it back through DecryptDES.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Revit2GFCLogin
{
    public class MyEncrypt
    {
        private static byte[] Keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static string encryptKey = "CHANGEME";

        /// <summary>
        /// Protects a password for the current Windows user (data protection), so that only this
        /// user on this machine can read it back.
        /// </summary>
        public static string EncryptDES(string encryptString)
        {
            try
            {
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                // Base64 turns the protected bytes into text that fits in the JSON history file.
                return Convert.ToBase64String(ProtectedData.Protect(inputByteArray, null, DataProtectionScope.CurrentUser));
            }
            catch
            {
                return encryptString;
            }
        }

        /// <summary>
        /// Reads a password that EncryptDES protected; one saved with DES before that still reads.
        /// </summary>
        public static string DecryptDES(string decryptString)
        {
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey);
                byte[] rgbIV = Keys;
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                try
                {
                    // Data protection is tried first. A CryptographicException means the bytes are
                    // not protected data this user can read, so the DES path runs next.
                    return Encoding.UTF8.GetString(ProtectedData.Unprotect(inputByteArray, null, DataProtectionScope.CurrentUser));
                }
                catch (CryptographicException)
                {
                }
                using (DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider())
                using (ICryptoTransform decryptor = dCSP.CreateDecryptor(rgbKey, rgbIV))
                using (MemoryStream mStream = new MemoryStream())
                using (CryptoStream cStream = new CryptoStream(mStream, decryptor, CryptoStreamMode.Write))
                {
                    cStream.Write(inputByteArray, 0, inputByteArray.Length);
                    // FlushFinalBlock processes the last block and strips padding before mStream
                    // is read. A wrong key or bad padding throws, and the outer catch returns the
                    // input.
                    cStream.FlushFinalBlock();

                    return Encoding.UTF8.GetString(mStream.ToArray());
                }
            }
            catch
            {
                return decryptString;
            }
        }
    }
}
