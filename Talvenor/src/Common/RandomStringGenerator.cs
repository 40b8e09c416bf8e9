/*
 * Builds random strings of letters and digits from a cryptographic random source.
 */
using System.Security.Cryptography;

namespace Talvenor.Common
{
    public class RandomStringGenerator : IRandomStringGenerator
    {
        const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

        public string GetRandomString(int length)
        {
            // Length 0 gives an empty string, and a negative length makes this allocation throw.
            var charArray = new char[length];
            var buffer = new byte[1];
            for (var i = 0; i < charArray.Length; i++)
            {
                // Rejecting bytes of 248 and above, where 248 is 62 times 4, keeps all 62
                // characters equally likely. For example, byte 200 is accepted and 200 % 62 = 14
                // picks 'O'.
                do
                    _random.GetBytes(buffer);
                while (buffer[0] >= Chars.Length * 4);
                charArray[i] = Chars[buffer[0] % Chars.Length];
            }
            return new string(charArray);
        }
    }
}
