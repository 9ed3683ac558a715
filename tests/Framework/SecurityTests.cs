using Bravedor.Security.Cryptography;
using Bravedor.Shared.Encryption;
using Xunit;

namespace Bravedor.Tests.Framework
{
    using Security = Bravedor.Security.Cryptography.Security;

    /// <summary>
    /// The encodings of database information and settings on the wire.
    /// </summary>
    public class SecurityTests
    {
        [Fact]
        public void SecurityDecryptsTheTextItEncrypted()
        {
            Security security;
            DebugHelper.InitDebugSession(out security);
            string info = "host|Bravedor Db|user|pässwörd|True";

            string cipher = security.EncryptToString(info);

            Assert.NotEqual(info, cipher);
            Assert.Equal(info, security.Decrypt(cipher));
        }

        [Fact]
        public void BlowFishDecryptsEachBlockOfAStandardVector()
        {
            // Eric Young's Blowfish test set: key 0123456789ABCDEF, clear 1111111111111111, cipher 61F9C3802281B096.
            BlowFish blowFish = new BlowFish("0123456789ABCDEF");

            Assert.Equal(new string('\x11', 16), blowFish.Decrypt_ECB("61F9C3802281B096" + "61f9c3802281b096"));
        }
    }
}
