using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Quatevia.ePOP3.Tools
{
    /// <summary>
    /// An RSA key pair with a session key. Strings are encrypted for the key's owner (RSA-OAEP
    /// over a fresh AES key); byte buffers are encrypted with the session key (AES-CBC, the IV
    /// leading the output), so two peers that share PublicKey, which carries the session key,
    /// can exchange buffers.
    /// </summary>
    public class RSA
    {
        private const string SessionKeyTag = "SessionKey";
        private readonly RSACryptoServiceProvider rsa;
        private readonly byte[] sessionKey;

        /// <summary>
        /// A new key pair, of the platform's default size, with a new session key. A peer waits
        /// 5 seconds for the key exchange, and Mono takes up to that to make a 2048-bit key.
        /// </summary>
        public RSA()
        {
            rsa = new RSACryptoServiceProvider();
            sessionKey = new byte[32];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(sessionKey);
            }
        }

        /// <summary>
        /// A key from its XML form: a full key, or the PublicKey of another instance. Without a
        /// session key, one is derived from the key itself.
        /// </summary>
        public RSA(string _key)
        {
            string open = "<" + SessionKeyTag + ">", close = "</" + SessionKeyTag + ">";
            int start = _key.IndexOf(open, StringComparison.Ordinal);
            string rsaKey = _key;
            if (start >= 0)
            {
                int end = _key.IndexOf(close, start, StringComparison.Ordinal);
                sessionKey = Convert.FromBase64String(_key.Substring(start + open.Length, end - start - open.Length));
                rsaKey = _key.Remove(start, end + close.Length - start);
            }
            rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(rsaKey);
            if (sessionKey == null)
            {
                using (SHA256 sha = SHA256.Create())
                {
                    sessionKey = sha.ComputeHash(Encoding.UTF8.GetBytes(rsa.ToXmlString(false)));
                }
            }
        }

        /// <summary>The public part of the key, with the session key.</summary>
        public string PublicKey
        {
            get
            {
                return rsa.ToXmlString(false) + "<" + SessionKeyTag + ">" + Convert.ToBase64String(sessionKey) + "</" + SessionKeyTag + ">";
            }
        }

        /// <summary>The text encrypted for the owner of the key, in Base64.</summary>
        public string Encrypt(string _text)
        {
            using (Aes aes = Aes.Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(_text ?? string.Empty);
                byte[] key = rsa.Encrypt(aes.Key, true);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                using (MemoryStream result = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(result))
                {
                    writer.Write(key.Length);
                    writer.Write(key);
                    writer.Write(aes.IV);
                    writer.Write(cipher);
                    writer.Flush();
                    return Convert.ToBase64String(result.ToArray());
                }
            }
        }

        /// <summary>The text that Encrypt gave; needs the private key.</summary>
        public string Decrypt(string _encrypted)
        {
            byte[] data = Convert.FromBase64String(_encrypted);
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            using (Aes aes = Aes.Create())
            {
                byte[] key = reader.ReadBytes(reader.ReadInt32());
                aes.Key = rsa.Decrypt(key, true);
                aes.IV = reader.ReadBytes(16);
                int offset = (int)reader.BaseStream.Position;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, offset, data.Length - offset);
                return Encoding.UTF8.GetString(plain);
            }
        }

        /// <summary>Encrypts _length bytes of _source into _destination; returns the number of bytes written.</summary>
        public int Encrypt(byte[] _source, int _offset, int _length, byte[] _destination)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = sessionKey;
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(_source, _offset, _length);
                Buffer.BlockCopy(aes.IV, 0, _destination, 0, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, _destination, aes.IV.Length, cipher.Length);
                return aes.IV.Length + cipher.Length;
            }
        }

        /// <summary>Decrypts _length bytes of _source, as Encrypt wrote them, into _destination; returns the number of bytes written.</summary>
        public int Decrypt(byte[] _source, int _offset, int _length, byte[] _destination)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = sessionKey;
                byte[] iv = new byte[16];
                Buffer.BlockCopy(_source, _offset, iv, 0, 16);
                aes.IV = iv;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(_source, _offset + 16, _length - 16);
                Buffer.BlockCopy(plain, 0, _destination, 0, plain.Length);
                return plain.Length;
            }
        }
    }
}
