using System.Text;
using Bravedor.Shared.Utilities;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace Bravedor.Shared.Encryption
{
    /// <summary>
    /// Blowfish in ECB mode over hexadecimal strings, as the add-in's settings keep their values.
    /// The cipher itself is BouncyCastle's.
    /// </summary>
    public class BlowFish
    {
        private const int BLOCK_SIZE = 8;
        private byte[] key;

        /// <summary>
        /// Creates the cipher with a key given in hexadecimal digits.
        /// </summary>
        /// <param name="hexKey">the key, in hexadecimal digits</param>
        public BlowFish(string hexKey)
        {
            int discarded;
            key = HexEncoding.GetBytes(hexKey, out discarded);
        }

        /// <summary>
        /// Decrypts hexadecimal cipher text block by block (ECB) and gives the text, UTF-8, without
        /// the zero bytes that pad its last block.
        /// </summary>
        /// <param name="cipherText">the cipher text, in hexadecimal digits</param>
        /// <returns>the plain text</returns>
        public string Decrypt_ECB(string cipherText)
        {
            int discarded;
            byte[] data = HexEncoding.GetBytes(cipherText, out discarded);

            BlowfishEngine engine = new BlowfishEngine();
            engine.Init(false, new KeyParameter(key));

            byte[] plain = new byte[data.Length - data.Length % BLOCK_SIZE];
            for (int offset = 0; offset < plain.Length; offset += BLOCK_SIZE)
            {
                engine.ProcessBlock(data, offset, plain, offset);
            }
            return Encoding.UTF8.GetString(plain).TrimEnd('\0');
        }
    }
}
