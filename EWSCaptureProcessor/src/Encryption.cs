using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace EWS_Capture_Processor
{
    public static class Encryption
    {
        private static string ivText = "IV_PLACEHOLDER_17";
        private static string keyText = "KEY_PLACEHOLDER_32_CHARACTERS_XX";

        public static string EncryptString(string ClearText) 
        {
            try
            {
                byte[] bytClearString = System.Text.Encoding.UTF8.GetBytes(ClearText);
                System.Security.Cryptography.SymmetricAlgorithm objSymmetricAlgorithm = System.Security.Cryptography.SymmetricAlgorithm.Create();
                System.IO.MemoryStream objMemoryStream = new System.IO.MemoryStream();
                byte[] rgbIV = System.Text.Encoding.ASCII.GetBytes(ivText);
                byte[] key = System.Text.Encoding.ASCII.GetBytes(keyText);
                System.Security.Cryptography.CryptoStream objCryptoStream = new System.Security.Cryptography.CryptoStream(
                                                                             objMemoryStream,
                                                                             objSymmetricAlgorithm.CreateEncryptor(key, rgbIV),
                                                                             System.Security.Cryptography.CryptoStreamMode.Write);
                objCryptoStream.Write(bytClearString, 0, bytClearString.Length);
                objCryptoStream.Close();
                return System.Convert.ToBase64String(objMemoryStream.ToArray());
            }
            catch
            {
                return "";
            }
        }

        public static string DecryptString(string EncryptedText)
        {
            try
            {
                byte[] bytEncryptedString = System.Convert.FromBase64String(EncryptedText);
                System.IO.MemoryStream objMemoryStream = new System.IO.MemoryStream();
                System.Security.Cryptography.SymmetricAlgorithm objSymmetricAlgorithm = System.Security.Cryptography.SymmetricAlgorithm.Create();
                byte[] rgbIV = System.Text.Encoding.ASCII.GetBytes(ivText);
                byte[] key = System.Text.Encoding.ASCII.GetBytes(keyText);
                System.Security.Cryptography.CryptoStream objCryptoStream = new System.Security.Cryptography.CryptoStream(
                                                                             objMemoryStream,
                                                                            objSymmetricAlgorithm.CreateDecryptor(key, rgbIV),
                                                                            System.Security.Cryptography.CryptoStreamMode.Write);
                objCryptoStream.Write(bytEncryptedString, 0, bytEncryptedString.Length);
                objCryptoStream.Close();
                /* Convert back to string */
                return System.Text.Encoding.UTF8.GetString(objMemoryStream.ToArray());
            }
            catch 
            {
                return "";
            }

        }



    }



}
