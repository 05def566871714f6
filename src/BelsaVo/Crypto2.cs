/*
 * Wraps AES so callers pass only a key string and text. DeriveKey turns the key string into the
 * AES key. Encrypt writes the IV in front of the ciphertext, and Decrypt reads that IV back from
 * the start of the slice before decrypting the rest. The Base64 pair takes a caller key and lets
 * bad input throw, while the byte pair uses the built-in key and turns format errors into null.
 * Every call creates and disposes its own hash and AES objects, so no state is shared between
 * calls.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BelsaVo
{
    /// <summary>
    /// 对称加密: AES-256-CBC, 密钥为密钥串的 SHA256, IV 置于密文之前.
    /// Base64 形式的 IV 取自明文的 HMAC, 同一密钥与明文得到同一密文(调用方比较密文, 如 User.LoginT 的密码); 字节形式为随机 IV.
    /// 无密钥的字节形式(网络包的控制文本)使用产品内置的密钥串.
    /// </summary>
    public static class Crypto2
    {
        /// <summary>
        /// Used only by the byte-array pair; changing it makes every byte ciphertext produced
        /// earlier undecryptable.
        /// </summary>
        private const string 内置密钥 = "BelsaVo.Net.TransferPacket/Crypto2";

        public static string EncryptToBase64(string key, string text)
        {
            // Null text passes through as null; an empty string still encrypts to the 16-byte IV
            // plus one padding block.
            if (text == null) return null;
            var k = DeriveKey(key);
            var plain = Encoding.UTF8.GetBytes(text);
            using (var hmac = new HMACSHA256(k))
            {
                // The HMAC is keyed with the same derived AES key, so the IV depends on both key
                // and plaintext; its 32-byte digest is cut to the 16-byte AES block size by the
                // resize below.
                var iv = hmac.ComputeHash(plain);
                Array.Resize(ref iv, 16);
                return Convert.ToBase64String(Encrypt(k, plain, iv));
            }
        }

        /// <summary>解密 EncryptToBase64 的结果; 密文非法时抛出异常</summary>
        public static string DecryptFromBase64(string key, string text)
        {
            if (text == null) return null;
            // A FormatException from bad Base64, an ArgumentException from a too-short buffer and
            // a CryptographicException from a wrong key or padding all reach the caller.
            var data = Convert.FromBase64String(text);
            return Encoding.UTF8.GetString(Decrypt(DeriveKey(key), data, 0, data.Length));
        }

        public static byte[] EncryptToBytes(string text)
        {
            // Null text is encrypted as empty, so decryption returns "" rather than null; Encrypt
            // generates a fresh random IV here, so equal texts give different bytes.
            return Encrypt(DeriveKey(内置密钥), Encoding.UTF8.GetBytes(text ?? ""));
        }

        /// <summary>解密 EncryptToBytes 的结果; 密文非法时返回 null</summary>
        public static string DecryptFromBytes(byte[] data, int offset, int count)
        {
            try
            {
                // Only cryptographic and argument errors become null, so callers treat null as an
                // unreadable packet.
                return Encoding.UTF8.GetString(Decrypt(DeriveKey(内置密钥), data, offset, count));
            }
            catch (CryptographicException) { return null; }
            catch (ArgumentException) { return null; }
        }

        private static byte[] DeriveKey(string key)
        {
            // A null key is hashed as an empty one; the 32-byte SHA-256 digest makes the cipher
            // AES-256.
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
            }
        }

        private static byte[] Encrypt(byte[] key, byte[] plain, byte[] iv = null)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                // A null iv asks AES for a random one; either way aes.IV is written first, which
                // is the layout Decrypt expects.
                if (iv != null) aes.IV = iv; else aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    // Disposing the CryptoStream flushes the final padded block into ms, so
                    // ToArray must come after this using block closes.
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(plain, 0, plain.Length);
                    }
                    return ms.ToArray();
                }
            }
        }

        private static byte[] Decrypt(byte[] key, byte[] data, int offset, int count)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            using (var aes = Aes.Create())
            {
                // AES has a 128-bit block, so the IV prefix is 16 bytes.
                int ivLen = aes.BlockSize / 8;
                // Rejects a negative offset, a slice shorter than the IV, or one that runs past
                // the end of data.
                if (offset < 0 || count < ivLen || offset + count > data.Length) throw new ArgumentException("密文长度非法");
                var iv = new byte[ivLen];
                Array.Copy(data, offset, iv, 0, ivLen);
                aes.Key = key;
                aes.IV = iv;
                using (var dec = aes.CreateDecryptor())
                {
                    return dec.TransformFinalBlock(data, offset + ivLen, count - ivLen);
                }
            }
        }
    }
}
