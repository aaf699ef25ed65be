using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Windows;

namespace Utils
{
    /// <summary>
    /// Static Rijndael helpers. Encrypt and Decrypt overloads must derive the key and IV the same
    /// way, or decryption fails.
    /// </summary>
    public class Crypto
    {
        /// <summary>
        /// encrypt a bytes array
        /// </summary>
        /// <param name="clearData"></param>
        /// <param name="Key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            // Key must be 16, 24 or 32 bytes and IV 16 bytes, the default block size, or the
            // setters throw.
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            // Closing flushes the final padded block into ms, so ms must not be read before this.
            cs.Close();
            // Padding rounds up to whole 16-byte blocks: 20 clear bytes give 32 cipher bytes, and
            // 32 clear bytes give 48.
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }

        /// <summary>
        /// encrypt a string
        /// </summary>
        /// <param name="clearText"></param>
        /// <returns></returns>
        public static string Encrypt(string clearText)
        {
            // The password is the hex SHA-256 of a constant string, so every call shares one key;
            // Decrypt(string) repeats this exact derivation.
            string EncryptionKey = Crypto.HashSHA256("ENCRYPTION_KEY_PLACEHOLDER");
            // UTF-16 bytes; Decrypt(string) decodes with the same encoding.
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(EncryptionKey,
                new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00 });
            // Order matters: the first 32 derived bytes become the key, the next 16 the IV.
            byte[] encryptedData = Encrypt(clearBytes,
                 pdb.GetBytes(32), pdb.GetBytes(16));

            // Base64 makes the ciphertext printable text; Decrypt(string) expects this form.
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// encrypt a bytes array using a password string
        /// </summary>
        /// <param name="clearData"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public static byte[] Encrypt(byte[] clearData, string Password)
        {
            // Same salt and the same 32-then-16 order as the other overloads, so output decrypts
            // with Decrypt(byte[], string).
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00 });
            return Encrypt(clearData, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        /// <summary>
        /// encrypt a file to another file using a password string
        /// </summary>
        /// <param name="fileIn"></param>
        /// <param name="fileOut"></param>
        /// <param name="Password"></param>
        public static void Encrypt(string fileIn, string fileOut, string Password)
        {
            FileStream fsIn = new FileStream(fileIn, FileMode.Open, FileAccess.Read);
            // fileOut is created, or truncated if it exists, before any reading starts.
            FileStream fsOut = new FileStream(fileOut, FileMode.Create, FileAccess.Write);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00 });
            Rijndael Algo = Rijndael.Create();
            Algo.Key = pdb.GetBytes(32);
            Algo.IV = pdb.GetBytes(16);
            // In read mode, data is encrypted as fsIn is read, and the final padded block comes
            // out at end of input.
            CryptoStream cs = new CryptoStream(fsIn, Algo.CreateEncryptor(), CryptoStreamMode.Read);
            int data;
            while ((data = cs.ReadByte()) != -1)
            {
                fsOut.WriteByte((byte)data);
            }
            fsOut.Close();
            cs.Close();
            fsIn.Close();
        }

        /// <summary>
        /// decrypt a bytes array
        /// </summary>
        /// <param name="cipherData"></param>
        /// <param name="Key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] cipherData,
                                    byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            try
            {
                alg.Key = Key;
                alg.IV = IV;
                CryptoStream cs = new CryptoStream(ms,
                    alg.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(cipherData, 0, cipherData.Length);
                // Close processes the last block and checks padding, so a wrong key or truncated
                // data usually throws here.
                cs.Close();
            }
            catch (Exception ex)
            {
                // Password is wrong or the data is damaged: the caller gets the error, not a
                // partial text.
                throw;
            }

            // The padding is stripped: 32 cipher bytes made from 20 clear bytes give back 20.
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }

        /// <summary>
        /// decrypt a string
        /// </summary>
        /// <param name="cipherText"></param>
        /// <returns></returns>
        public static string Decrypt(string cipherText)
        {
            // Must match Encrypt(string) exactly: same hashed string, same salt, same 32-then-16
            // byte order.
            string EncryptionKey = Crypto.HashSHA256("ENCRYPTION_KEY_PLACEHOLDER");
            // Throws FormatException if the input is not valid Base64.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(EncryptionKey,
                new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00 });
            byte[] decryptedData = Decrypt(cipherBytes,
                 pdb.GetBytes(32), pdb.GetBytes(16));

            return Encoding.Unicode.GetString(decryptedData);
        }

        /// <summary>
        /// decrypt a bytes array using a password string
        /// </summary>
        /// <param name="cipherData"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] cipherData, string Password)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00 });
            return Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        /// <summary>
        /// decrypt a file to another file using a password string
        /// </summary>
        /// <param name="fileIn"></param>
        /// <param name="fileOut"></param>
        /// <param name="Password"></param>
        public static void Decrypt(string fileIn, string fileOut, string Password)
        {
            FileStream fsIn = new FileStream(fileIn, FileMode.Open, FileAccess.Read);
            FileStream fsOut = new FileStream(fileOut, FileMode.Create, FileAccess.Write);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00 });
            Rijndael Algo = Rijndael.Create();
            Algo.Key = pdb.GetBytes(32);
            Algo.IV = pdb.GetBytes(16);
            // Decryption happens while reading, so a wrong password usually throws near the end,
            // after part of fileOut is written.
            CryptoStream cs = new CryptoStream(fsIn, Algo.CreateDecryptor(), CryptoStreamMode.Read);
            int data;
            while ((data = cs.ReadByte()) != -1)
            {
                fsOut.WriteByte((byte)data);
            }
            fsOut.Close();
            cs.Close();
            fsIn.Close();
        }

        /// <summary>
        /// hash a string using the SHA256 algorithm
        /// </summary>
        /// <param name="Password"></param>
        /// <returns></returns>
        public static string HashSHA256(string Password)
        {            
            // Hashes the UTF-16 bytes, so the result differs from a UTF-8 hash of the same text.
            // Output is 64 lowercase hex characters.
            HashAlgorithm hasher = HashAlgorithm.Create("SHA256");
            byte[] data = hasher.ComputeHash(Encoding.Unicode.GetBytes(Password));
            string s = Util.BytesToHex(data);
            return s;
        }

        /// <summary>
        /// hash a string with an encoding using the SHA256 algorithm
        /// </summary>
        /// <param name="Password"></param>
        /// <returns></returns>
        public static string HashSHA256(string Password, Encoding encoding)
        {
            HashAlgorithm hasher = HashAlgorithm.Create("SHA256");
            // The encoding picks the bytes hashed, so the same text gives a different digest for
            // each encoding.
            byte[] data = hasher.ComputeHash(encoding.GetBytes(Password));
            string s = Util.BytesToHex(data);
            return s;
        }

        /// <summary>
        /// hash a string using the SHA256 algorithm
        /// </summary>
        /// <param name="Password"></param>
        /// <returns></returns>
        public static string HashSHA256(byte[] Password)
        {
            HashAlgorithm hasher = HashAlgorithm.Create("SHA256");
            string s = Util.BytesToHex(hasher.ComputeHash(Password));
            return s;
        }
    }
}
