/*
 * Tests the UcUtility auth-code round trip, expiry, decoding of PHP-made text, the encoding
 * helpers and HttpHelper.ReadFully. Whenever text cannot be recovered, decoding is expected to
 * return an empty string, not throw.
 */
using System;
using System.IO;
using System.Threading;
using Common;
using Csdn;
using Xunit;

namespace Csdn.Tests
{
    public class UcUtilityTests
    {
        /// <summary>
        /// 用配置的密钥加密后，经单参数 AuthCodeDecode 解回；换密钥或空串得到空串
        /// </summary>
        [Theory]
        [InlineData("uid=1&username=admin")]
        [InlineData("用户名=张三")]
        public void ConfiguredKeyRoundTrips(string text)
        {
            string encoded = UcUtility.AuthCodeEncode(text, UcConfig.UcKey, 3600);

            // This passes only if the one-argument overload decodes with the configured UC_KEY.
            Assert.Equal(text, UcUtility.AuthCodeDecode(encoded));
            Assert.Equal("", UcUtility.AuthCodeDecode(encoded, "other-key"));
            Assert.Equal("", UcUtility.AuthCodeDecode(""));
        }

        /// <summary>
        /// 有效期 1 秒：到期前能解，到期后得到空串
        /// </summary>
        [Fact]
        public void ExpiredTextDecodesEmpty()
        {
            long start = UcUtility.Time();
            // Spin until Time() ticks over, so encoding starts a fresh second and the immediate
            // decode stays inside the one-second lifetime.
            while (UcUtility.Time() == start)
            {
                Thread.Sleep(10);
            }
            string encoded = UcUtility.AuthCodeEncode("uid=1", UcConfig.UcKey, 1);
            Assert.Equal("uid=1", UcUtility.AuthCodeDecode(encoded));

            // Two seconds clears the lifetime even though Time() counts whole seconds.
            Thread.Sleep(2000);
            Assert.Equal("", UcUtility.AuthCodeDecode(encoded));
        }

        /// <summary>
        /// PHP 版本以密钥 secret、不设有效期加密的文本
        /// </summary>
        [Fact]
        public void DecodesPhpOutput()
        {
            Assert.Equal("uid=7&username=张三", UcUtility.AuthCodeDecode("d87qqbG0XeZQKpwgGuyPd4aKhPPjMUCcIAJ+9GtP7lT/jadnIKfvrARZ4prBbfcjcJZ", "secret"));
        }

        [Fact]
        public void Helpers()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", UcUtility.MD5("abc"));
            // The input has no trailing padding, so unpadded text must decode.
            Assert.Equal("ab", UcUtility.Base64Decode("YWI"));
            Assert.Equal("5Lit", UcUtility.Base64Encode("中"));
            Assert.Equal("/wA=", UcUtility.Base64Encode(new byte[] { 0xff, 0x00 }));
            // Expects lowercase percent escapes over UTF-8 bytes, with & escaped too.
            Assert.Equal("a%20b%e4%b8%ad%26", UcUtility.EncodeCode("a b中&"));
            // Time() is read first, so it may trail UtcNow by up to one second but never lead it.
            Assert.InRange(UcUtility.Time() - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -1, 0);
        }

        [Fact]
        public void ReadFullyReturnsWholeStream()
        {
            byte[] data = new byte[300];
            new Random(1).NextBytes(data);

            Assert.Equal(data, HttpHelper.ReadFully(new MemoryStream(data)));
        }
    }
}
