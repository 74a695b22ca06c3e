using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CyriRex.SVRecipeExecutor
{
    /// <summary>
    /// Round-trips strings through TripleDES with a fixed key and IV. The same plaintext therefore
    /// always yields the same bytes, and only this class can read what it wrote.
    /// </summary>
    public static class StringEncryption
    {
        // 24 chars key
        static private byte[] key = new byte[] {
            (byte)1,(byte)2,(byte)3,(byte)4,(byte)5,(byte)6,(byte)7,(byte)8,
            (byte)9,(byte)10,(byte)11,(byte)12,(byte)13,(byte)14,(byte)15,(byte)16,
            (byte)17,(byte)18,(byte)19,(byte)20,(byte)21,(byte)22,(byte)23,(byte)24};
        // 8 chars IV (has to be *exactly* 8)
        static private byte[] iv = new byte[] {
            (byte)66,(byte)38,(byte)199,(byte)123,(byte)71,(byte)29,(byte)193,(byte)228};
        /// <summary>
        /// Encrypts a given string.
        /// </summary>
        /// <param name="stringToEncrypt">
        /// String to be encrypted.
        /// </param>
        /// <returns>
        /// Encrypted bytes.
        /// </returns>
        public static byte[] EncryptString(string stringToEncrypt)
        {
            return EncryptTextToMemory(stringToEncrypt);
        }
        /// <summary>
        /// Decrypts a given string.
        /// </summary>
        /// <param name="stringToDecrypt">
        /// Bytes to be decrypted.
        /// </param>
        /// <returns>
        /// Decrypted string.
        /// </returns>
        public static string DecryptString(byte[] stringToDecrypt)
        {
            return DecryptTextFromMemory(stringToDecrypt);
        }
        private static byte[] GetBytes(string str)
        {
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }
        private static byte[] EncryptTextToMemory(string Data)
        {
            MemoryStream mStream = new MemoryStream();
            TripleDES provider = new TripleDESCryptoServiceProvider();
            ICryptoTransform transform = provider.CreateEncryptor(key, iv);
            CryptoStream encryptedStream = new CryptoStream(mStream, transform, CryptoStreamMode.Write);
            // Each character becomes one byte before encryption.
            byte[] toEncrypt = new ASCIIEncoding().GetBytes(Data);
            encryptedStream.Write(toEncrypt, 0, toEncrypt.Length);
            // Writes the final padded block. Without this call, ToArray would miss the last block.
            // With the default padding, 5 characters give 8 bytes and 8 characters give 16.
            encryptedStream.FlushFinalBlock();
            byte[] encryptedBytes = mStream.ToArray();
            encryptedStream.Close();
            mStream.Close();
            return encryptedBytes;
        }
        private static string DecryptTextFromMemory(byte[] Data)
        {
            MemoryStream mStream = new MemoryStream(Data);
            TripleDES provider = new TripleDESCryptoServiceProvider();
            ICryptoTransform transform = provider.CreateDecryptor(key, iv);
            CryptoStream cryptoStream = new CryptoStream(mStream, transform, CryptoStreamMode.Read);
            // Padded ciphertext is never shorter than its plaintext, so Data.Length bytes are
            // enough to hold the result.
            byte[] fromEncrypt = new byte[Data.Length];
            //Read the data out of the crypto stream.
            cryptoStream.Read(fromEncrypt, 0, fromEncrypt.Length);
            //Convert the byte array back into a string.
            return new ASCIIEncoding().GetString(fromEncrypt);
        }
    }
}
