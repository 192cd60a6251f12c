/*
 * Command-line demo that encrypts its single argument with the configured UC_KEY for 3600 seconds
 * and prints the ciphertext, then the decoded text.
 */
using System;
using Csdn;

namespace Example
{
    /// <summary>
    /// 用配置中的 UC_KEY 加密参数文本（有效期 3600 秒），再解密回来
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe <text>");
                return 1;
            }
            string encoded = UcUtility.AuthCodeEncode(args[0], UcConfig.UcKey, 3600);
            Console.WriteLine(encoded);
            // The one-argument overload has to decode with the same configured key for this line
            // to print the original text.
            Console.WriteLine(UcUtility.AuthCodeDecode(encoded));
            return 0;
        }
    }
}
