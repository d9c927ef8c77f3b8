/*
 * Turns strings into MD5 and SHA-256 hex digests, Base64 text and AES ciphertext, reading text as
 * UTF-8 unless the caller passes an encoding. The MD5, Base64-encoding and AES methods catch every
 * exception and return an empty string instead. The SHA-256 methods and Base64 decoding let
 * exceptions reach the caller. GetTokenValue signs uploads with MD5EncryptUpper.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TSALDIPriceUpload.Utils
{
    public class CryptoHelper
    {
        /// <summary>
        /// Returns the 32-character lowercase hex MD5 of the UTF-8 bytes. Each byte is formatted
        /// with "x" and left-padded, so 0x0A becomes "a" and then "0a", keeping every byte at two
        /// characters. A null content throws inside the try and yields an empty string.
        /// </summary>
        public string MD5Encrypt(string content)
        {
            StringBuilder stringBuilder = new StringBuilder();
            
            try
            {
                MD5 md5Hash = new MD5CryptoServiceProvider();
                byte[] hash = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(content));
                for (int i = 0; i < hash.Length; i++)
                {
                    stringBuilder.Append(hash[i].ToString("x").PadLeft(2, '0')); // lowercase
                }
               
            }
            catch (Exception)
            {
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Works like MD5Encrypt but formats with "X", so 0x0A becomes "0A"; the request token is
        /// built from this uppercase form.
        /// </summary>
        public string MD5EncryptUpper(string content)
        {
            StringBuilder stringBuilder = new StringBuilder();

            try
            {
                MD5 md5Hash = new MD5CryptoServiceProvider();
                byte[] hash = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(content));
                
                for (int i = 0; i < hash.Length; i++)
                {
                    stringBuilder.Append(hash[i].ToString("X").PadLeft(2, '0')); // uppercase
                }

            }
            catch (Exception)
            {
            }
            return stringBuilder.ToString();
        }


        /// <summary>
        ///  字符串MD5加密(取加密结果的中间16位字符)
        /// </summary> 
        public string MD5EncryptBit(string content)
        {
            string result = string.Empty;
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                // BitConverter.ToString with start 4 and length 8 formats hash bytes 4 to 11 as
                // dash-separated pairs. Removing the dashes and lowering leaves the 16 middle
                // characters of the 32-character hex hash.
                result = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(content)), 4, 8);
                result = result.Replace("-", "");
                result = result.ToLower();
                return result;
            }
            catch (Exception)
            {
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// base64编码 
        /// </summary>
        public string EncryptBase64String(string content)
        {
            string result = string.Empty;

            try
            {
                Encoding encode = Encoding.UTF8;
                byte[] bytedata = encode.GetBytes(content);
                result = Convert.ToBase64String(bytedata);
            }
            catch (Exception)
            {
                result = string.Empty;
            }
            return result;

        }
        /// <summary>
        /// base64解码 
        /// </summary>
        public string DecryptBase64String(string content)
        {
            string resultStr = string.Empty;
            // Decoding runs before the try, so null or malformed Base64 throws to the caller; only
            // the UTF-8 conversion is guarded.
            byte[] bytedata = Convert.FromBase64String(content);
            try
            {
                resultStr = Encoding.UTF8.GetString(bytedata);
            }
            catch
            {
                resultStr = string.Empty;
            }
            return resultStr;
        }


        /// <summary>
        /// AES加密 
        /// </summary>
        public string AesEncrypt(string source, string key, CipherMode mode, PaddingMode padding)
        {
            string token = string.Empty;
            try
            {
                using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                {

                    // The key's UTF-8 bytes become the AES key directly, so the key string must
                    // encode to 16, 24 or 32 bytes. Any other length makes this assignment throw,
                    // and the method returns an empty token.
                    aes.Key = Encoding.UTF8.GetBytes(key);
                    aes.Mode = mode;
                    aes.Padding = padding;
                    // The IV is the first 16 key bytes, so the same key, mode, padding and text
                    // give the same ciphertext, and AesDecrypt can rebuild the IV from the key
                    // alone.
                    aes.IV = aes.Key.Take(16).ToArray();

                    using (ICryptoTransform cryptoTransform = aes.CreateEncryptor())
                    {
                        byte[] bytedata = Encoding.UTF8.GetBytes(source);
                        byte[] value = cryptoTransform.TransformFinalBlock(bytedata, 0, bytedata.Length);
                        aes.Clear();
                        aes.Dispose();
                        // The ciphertext is returned as Base64, the form AesDecrypt expects as its
                        // source.
                        token = Convert.ToBase64String(value, 0, value.Length);
                    }
                }
            }
            catch (Exception)
            {
            }
            return token;
        }

        /// <summary>
        ///  AES解密
        /// </summary>
        public string AesDecrypt(string source, string key, CipherMode mode, PaddingMode padding)
        {
            string result = string.Empty;
            try
            {
                using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                {
                    aes.Key = Encoding.UTF8.GetBytes(key);
                    aes.Mode = mode;
                    aes.Padding = padding;
                    aes.IV = aes.Key.Take(16).ToArray();
                    using (ICryptoTransform cryptoTransform = aes.CreateDecryptor())
                    {
                        // Source must be Base64 of ciphertext made with the same key, mode and
                        // padding; a bad string, key or padding throws and leaves the result
                        // empty.
                        byte[] bytedata = Convert.FromBase64String(source);
                        byte[] plaindata = cryptoTransform.TransformFinalBlock(bytedata, 0, bytedata.Length);
                        aes.Clear();
                        result = Encoding.UTF8.GetString(plaindata);
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }


        /// <summary>
        /// 不带KEY的SHA256加密
        /// </summary>
        public string SHA256Encrypt(string input, Encoding encoding)
        {
            // Unkeyed SHA-256 of the input in the caller's encoding, returned as 64 uppercase hex
            // characters.
            return HashEncrypt(SHA256.Create(), input, encoding);
        }

        /// <summary>
        /// 带KEY的SHA256加密
        /// </summary>
        public string SHA256Encrypt(string input, string strKey, Encoding encoding)
        {
            // HMAC-SHA256 keyed by strKey in the same encoding as the input; the 32-byte MAC
            // becomes 64 uppercase hex characters.
            using (HMACSHA256 hMACSHA256 = new HMACSHA256(encoding.GetBytes(strKey)))
            {
                byte[] bytes = hMACSHA256.ComputeHash(encoding.GetBytes(input));
                return BitConverter.ToString(bytes).Replace("-", "");
            }
        }

        /// <summary>
        /// BitConverter gives uppercase pairs joined by dashes, for example bytes 0x0A and 0xFF
        /// give "0A-FF", and removing the dashes leaves "0AFF".
        /// </summary>
        private string HashEncrypt(HashAlgorithm hashAlgorithm, string input, Encoding encoding)
        {
            byte[] bytes = hashAlgorithm.ComputeHash(encoding.GetBytes(input));
            return BitConverter.ToString(bytes).Replace("-", "");
        }




    }
}
