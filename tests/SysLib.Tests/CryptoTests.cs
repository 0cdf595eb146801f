using System.Text;
using Evvilix.Sys.Lib.Cryptography;
using Xunit;

namespace SysLib.Tests
{
    public class CryptoTests
    {
        [Fact]
        public void BCryptPasswordHashVerifiesTheSameUserAndPasswordOnly()
        {
            // The user name is lowered before hashing, so "Admin" here matches "admin" below. The
            // password keeps its case.
            var hash = Crypto.GeneratePasswordHash("Admin", "secret");
            Assert.True(Crypto.IsBCryptHash(hash));
            // The stored hash is BCrypt of SHA1(lower(user) + password).
            Assert.True(Crypto.VerifyHash(Crypto.GetShaHash("admin" + "secret"), hash));
            Assert.False(Crypto.VerifyHash(Crypto.GetShaHash("admin" + "Secret"), hash));
        }

        [Fact]
        public void LegacySaltedHashAndChainCustomersVerify()
        {
            var sha = Crypto.GetShaHash("admin" + "secret");
            var legacy = Crypto.GenerateHashForPassword(sha, 3, null, Crypto.PasswordHashIterationsMaxDigits);
            // The iteration count is written zero-padded at the end: 3 becomes "003".
            Assert.EndsWith("003", legacy);
            Assert.True(Crypto.VerifyHash(sha, legacy));
            Assert.False(Crypto.VerifyHash(Crypto.GetShaHash("admin" + "other"), legacy));
            // Chain customers compare plain text.
            Assert.True(Crypto.VerifyHash("plain", "plain", isChainCustomer: true));
            // Chain customers compare plain text, so a stored hash never matches.
            Assert.False(Crypto.VerifyHash("plain", legacy, isChainCustomer: true));
        }

        [Fact]
        public void SaltedDigestVerifies()
        {
            var hash = Crypto.ComputeHash("secretadmin", DigestAlgorithm.Sha1);
            Assert.True(Crypto.VerifyHash("secretadmin", DigestAlgorithm.SHA1, hash));
            Assert.False(Crypto.VerifyHash("secretAdmin", DigestAlgorithm.SHA1, hash));
        }

        [Theory]
        [InlineData(8, 24, 192, DigestAlgorithm.SHA1)]
        [InlineData(-1, -1, -1, DigestAlgorithm.SHA256)]
        public void RijndaelEnhancedRoundTripsOnlyWithTheSamePassPhrase(int minSalt, int maxSalt, int keySize, DigestAlgorithm digest)
        {
            var data = Encoding.UTF8.GetBytes("<TransactionInfo Count=\"42\" />");
            byte[] encrypted, again;
            using (var rijndael = new RijndaelEnhanced("user-1", minSalt, maxSalt, keySize, digest, null, 3))
            {
                encrypted = rijndael.EncryptToBytes(data);
                again = rijndael.EncryptToBytes(data);
                Assert.Equal(data, rijndael.DecryptToBytes(encrypted));
                Assert.Equal("pw", rijndael.Decrypt(rijndael.Encrypt("pw")));
            }
            // A random salt makes each encryption differ.
            Assert.NotEqual(encrypted, again);
            using (var other = new RijndaelEnhanced("user-2", minSalt, maxSalt, keySize, digest, null, 3))
                Assert.Null(other.DecryptToBytes(encrypted));
        }
    }
}
