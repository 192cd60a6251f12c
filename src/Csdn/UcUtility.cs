/*
 * Encrypts and decrypts strings with a shared key, and adds an optional expiry time and an
 * integrity check. AuthCode derives subkeys from MD5 hashes of the key and takes a 4-character
 * salt from the current time. It then runs an RC4-style keystream over a payload made of a
 * timestamp, a check value and the text, and Base64-encodes the result. The Encode and Decode
 * wrappers catch all exceptions and return "" instead. The remaining helpers cover Unix time,
 * Base64 in one byte per character, percent-encoding and hex MD5.
 */
using System;
using System.Security.Cryptography; 
using System.Text;

namespace Csdn
{
    public static class UcUtility
    {
        /// <summary>
        ///  解密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string AuthCodeDecode(string str)
        {
            return AuthCodeDecode(str, UcConfig.UcKey);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="str"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string AuthCodeDecode(string str, string key)
        {
            return AuthCodeDecode(str, key, 0);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="str"></param>
        /// <param name="key"></param>
        /// <param name="expiry"></param>
        /// <returns></returns>
        public static string AuthCodeDecode(string str, string key, int expiry)
        {
            try
            {
                return AuthCode(str, AuthCodeMethod.Decode, key, expiry);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string AuthCodeEncode(string str)
        {
            return AuthCodeEncode(str, UcConfig.UcKey);
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="str"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string AuthCodeEncode(string str, string key)
        {
            return AuthCodeEncode(str, key, 0);
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="str"></param>
        /// <param name="key"></param>
        /// <param name="expiry"></param>
        /// <returns></returns>
        public static string AuthCodeEncode(string str, string key, int expiry)
        {
            try
            {
                return AuthCode(str, AuthCodeMethod.Encode, key, expiry);
            }
            catch
            {
                return "";
            }
        }

        public static string AuthCode(string str, AuthCodeMethod operation, string key, int expiry)
        {
            // Length of the salt keyc. Encode appends it to the front of the output, and Decode
            // reads it back from the front of the input.
            int ckey_length = 4;   // 随机密钥长度 取值 0-32;
            // The key becomes 32 hex characters. keya, the MD5 of its first half, feeds the
            // keystream. keyb, the MD5 of its second half, is used only in the integrity check.
            key = MD5(key);
            string keya = MD5(key.Substring(0, 16));
            string keyb = MD5(key.Substring(16, 16));
            // The time-based salt changes between calls, so encoding the same text twice gives
            // different outputs.
            string cnow = MD5(MicroTime());
            string keyc = ckey_length > 0 ? (operation == AuthCodeMethod.Decode ? str.Substring(0, ckey_length) : cnow.Substring(cnow.Length - ckey_length)) : string.Empty;
            // cryptkey is 32 + 32 = 64 hex characters. rndkey[i] therefore takes the character
            // code of cryptkey[i % 64].
            string cryptkey = keya + MD5(keya + keyc);
            int key_length = cryptkey.Length;
            // Encode builds the payload: the expiry as an absolute Unix time (expiry plus Time(),
            // or 0 for no expiry), then 16 hex characters of MD5(text + keyb), then the text. The
            // UTF-8 bytes are reread as ISO-8859-1 so that each character holds exactly one byte,
            // which the XOR below casts to byte. Decode reaches the same one-byte-per-character
            // form through Base64Decode. Decode then reads the first 10 characters as the
            // timestamp, so the format here must produce exactly 10 characters.
            str = operation == AuthCodeMethod.Decode ? Base64Decode(str.Substring(ckey_length)) : Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.UTF8.GetBytes((expiry > 0 ? expiry + Time() : 0L).ToString(ECo8dAxFuP8Y8VDWW5.h.Ygi2Fh0hm(2302)) + MD5(str + keyb).Substring(0, 16) + str));
            int string_length = str.Length;
            string returnstr = string.Empty;
            int[] rndkey = new int[256];
            int i, j, a, tmp;
            for (i = 0; i < 256; i++) rndkey[i] = cryptkey[i % key_length];
            int[] box = new int[256];
            // RC4 key scheduling: box starts as 0 to 255 and is shuffled by swaps driven by
            // rndkey.
            for (i = 0; i < 256; i++) box[i] = i; for (i = j = 0; i < 256; i++)
            {
                j = (j + box[i] + rndkey[i]) % 256;
                tmp = box[i];
                box[i] = box[j];
                box[j] = tmp;
            }
            byte[] result = new byte[string_length];
            // RC4 output: each byte is XORed with the next keystream byte. Applying the same
            // stream twice restores the input, so encryption and decryption share this loop as
            // long as keyc matches.
            for (a = i = j = 0; i < string_length; i++)
            {
                a = (a + 1) % 256;
                j = (j + box[a]) % 256;
                tmp = box[a];
                box[a] = box[j];
                box[j] = tmp;
                result[i] = (byte)(str[i] ^ (box[(box[a] + box[j]) % 256]));
            }
            // Used only by Decode. Encode Base64-encodes the raw result bytes instead.
            returnstr = System.Text.Encoding.UTF8.GetString(result);
            if (operation == AuthCodeMethod.Decode)
            {
                // Accepts the text only if the timestamp is 0 or still in the future, and the
                // 16-character check matches MD5(text + keyb). For example, expiry 3600 encoded at
                // time T stores T+3600, and decoding after that time returns "". Text that is not
                // a number makes long.Parse throw, and the wrappers turn that into "".
                if ((long.Parse(returnstr.Substring(0, 10)) == 0 || long.Parse(returnstr.Substring(0, 10)) > Time()) && returnstr.Substring(10, 16).Equals(MD5(returnstr.Substring(26) + keyb).Substring(0, 16)))
                {
                    return returnstr.Substring(26);
                }
                return string.Empty;
            }
            else
                return keyc + Base64Encode(result).Replace("=", string.Empty);
        }

        public static long Time()
        {
            DateTime dt19700101 = new DateTime(1970, 1, 1);
            // A tick is 100 ns, so dividing by 10,000,000 gives whole seconds since 1970-01-01.
            long ret = (DateTime.UtcNow.Ticks - dt19700101.Ticks) / 10000000L;
            return ret;
        }

        private static string MicroTime()
        {
            long timestamp = Time();
            int microSec = DateTime.UtcNow.Millisecond;
            // The millisecond value is right-padded to 8 digits. For example, 5 becomes
            // "0.50000000", followed by a space and the seconds value.
            string microSecStr = "0." + microSec.ToString().PadRight(8, '0');
            return microSecStr + " " + timestamp.ToString();
        }

        public static string Base64Encode(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        public static string Base64Encode(string thisEncode)
        {
            string retEncode = "";
            try
            {
                byte[] btyEncode = System.Text.Encoding.UTF8.GetBytes(thisEncode);
                retEncode = Convert.ToBase64String(btyEncode);
            }
            catch
            {
                retEncode = thisEncode;
            }
            return retEncode;
        }

        /// <summary>
        /// Pads the input to a multiple of 4, so "QUI" becomes "QUI=". Each decoded byte then
        /// becomes one character in the 0 to 255 range.
        /// </summary>
        public static string Base64Decode(string code)
        {
            while (code.Length % 4 != 0)
            {
                code += "=";
            }
            string retEncode = "";
            byte[] btyEncode = Convert.FromBase64String(code);
            foreach (var b in btyEncode)
            {
                retEncode += (char)b;
            }
            return retEncode;
        }

        /// <summary>
        /// Characters in lookString are kept as they are. Any other character becomes its UTF-8
        /// bytes in lowercase hex, so a space becomes "%20", "é" becomes "%c3%a9" and "A" becomes
        /// "%41".
        /// </summary>
        public static string EncodeCode(string str)
        {
            string result = string.Empty;
            string lookString = "`1234567890-=\\qwertyuiop[]asdfghjkl;'zxcvbnm,./~!@#$%^_+|>?";
            for (int i = 0; i < str.Length; i++)
            {
                string sub = str.Substring(i, 1);
                if (lookString.Contains(sub))
                    result += sub;
                else
                {
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sub);
                    foreach (var b in bytes)
                    {
                        result += @"%" + b.ToString(@"x2");
                    }
                }
            }
            return result;
        }

        public static string MD5(string str)
        {
            byte[] b = System.Text.Encoding.UTF8.GetBytes(str);
            b = new MD5CryptoServiceProvider().ComputeHash(b);
            string ret = "";
            for (int i = 0; i < b.Length; i++)
                ret += b[i].ToString("x").PadLeft(2, '0');

            return ret;
        }
    }
}
