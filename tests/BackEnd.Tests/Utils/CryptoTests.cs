/*
 * Round-trip checks for Crypto: text encrypted without a password, byte arrays and files with a
 * password, and SHA-256 hashing of text with and without a given encoding.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using global::Utils;
using Xunit;

namespace BackEnd.Tests.Utils
{
    public class CryptoTests
    {
        [Fact]
        public void StringsAndBytesDecryptToTheOriginal()
        {
            var cipherText = Crypto.Encrypt("a secret text");
            Assert.NotEqual("a secret text", cipherText);
            Assert.Equal("a secret text", Crypto.Decrypt(cipherText));

            var bytes = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            var cipherBytes = Crypto.Encrypt(bytes, "password");
            Assert.NotEqual(bytes, cipherBytes);
            Assert.Equal(bytes, Crypto.Decrypt(cipherBytes, "password"));
            // A wrong password must fail with some CryptographicException type rather than return
            // other bytes.
            Assert.ThrowsAny<CryptographicException>(() => Crypto.Decrypt(cipherBytes, "wrong password"));
        }

        [Fact]
        public void FilesDecryptToTheOriginalEvenOverLongerFiles()
        {
            var folder = UtilsEnv.TempFolder();
            string clear = Path.Combine(folder, "clear"), cipher = Path.Combine(folder, "cipher"), back = Path.Combine(folder, "back");
            File.WriteAllBytes(clear, Encoding.UTF8.GetBytes("file content"));
            // Both target files start out 5000 bytes long, longer than the result. The check
            // passes only if the bytes beyond the new content are gone.
            File.WriteAllBytes(cipher, new byte[5000]);
            File.WriteAllBytes(back, new byte[5000]);
            Crypto.Encrypt(clear, cipher, "password");
            Crypto.Decrypt(cipher, back, "password");
            Assert.Equal("file content", File.ReadAllText(back));
        }

        [Fact]
        public void Sha256OfAKnownText()
        {
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Crypto.HashSHA256("abc", Encoding.ASCII));
            // The overload without an encoding must hash the UTF-16 bytes of the text.
            Assert.Equal(Crypto.HashSHA256(Encoding.Unicode.GetBytes("abc")), Crypto.HashSHA256("abc"));
        }
    }
}
