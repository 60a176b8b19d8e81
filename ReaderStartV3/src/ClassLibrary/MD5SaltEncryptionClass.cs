/*
 * Produces a salted MD5 password hash in the crypt form "$1$<salt>$<22 characters>". A first input
 * of password, prefix and salt is extended with a digest of password, salt and password, plus a
 * pattern of bytes driven by the bits of the password length. It is then rehashed 1000 times in a
 * fixed mix of password, salt and the previous digest. The 16-byte result is packed into 22
 * characters by To64, and ArrayConcat grows each digest input.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ClassLibrary
{
    public static class MD5SaltEncryptionClass
    {
        /// <summary>
        /// Written at the front of the output and also mixed into the first digest input.
        /// </summary>
        private const string MD5SaltStringStart = "$1$";
        private const int    MD5SaltLength      = 8;

        /// <summary>
        /// The 62 characters a generated salt is drawn from. To64 indexes the 64-character alphabet
        /// below with 6-bit values.
        /// </summary>
        private const string SaltSource = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        private const string Itoa64     = "./0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// Returns array1 followed by the first max bytes of array2, or all of array2 when max is
        /// 0. A max larger than array2 makes BlockCopy throw.
        /// </summary>
        private static byte[] ArrayConcat(byte[] array1, byte[] array2, int max = 0)
        {
            if(max == 0)
            {
                max = array2.Length;
            }

            var array = new byte[array1.Length + max];
            Buffer.BlockCopy(array1, 0, array, 0, array1.Length);
            Buffer.BlockCopy(array2, 0, array, array1.Length, max);
            return array;
        }

        /// <summary>
        /// Writes length characters, taking the low 6 bits of value for each and then shifting
        /// right, so the least significant bits come first. For example, value 2 with length 2
        /// gives "0.".
        /// </summary>
        private static string To64(int value, int length)
        {
            var buildString = new StringBuilder();

            while(0 < length--)
            {
                buildString.Append(Itoa64.Substring(value & 0x3F, 1));
                value >>= 6;
            }

            return buildString.ToString();
        }

        public static string MD5SaltEncrypt(string password)
        {
            return MD5SaltEncrypt(password, null);
        }

        public static string MD5SaltEncrypt(string password, string salt)
        {
            string saltValue;
            // A null, empty or whitespace salt means one is generated: each of 8 random bytes
            // picks a character by its value modulo 62.
            if(string.IsNullOrWhiteSpace(salt))
            {
                var saltBuilder = new StringBuilder();
                using(var random = RandomNumberGenerator.Create())
                {
                    var randomBytes = new byte[MD5SaltLength];
                    random.GetBytes(randomBytes);
                    for(var i = 0; i < MD5SaltLength; i++)
                    {
                        saltBuilder.Append(SaltSource[randomBytes[i] % SaltSource.Length]);
                    }
                }

                saltValue = saltBuilder.ToString();
            }
            else
            {
                // A given salt is left-padded with '0' to 8 characters and cut to its first 8, so
                // "abc" becomes "00000abc".
                saltValue = salt.PadLeft(MD5SaltLength, '0').Substring(0, MD5SaltLength);
            }

            // Rule 1 
            var digestInput =
                Encoding.UTF8.GetBytes(password + MD5SaltStringStart + saltValue);

            var md5 = MD5.Create();


            // Rule 2
            var pwdSaltPwdHash = md5.ComputeHash(Encoding.UTF8.GetBytes(password
                                                                                + saltValue
                                                                                + password));

            // Rule 3 a 
            var length = Encoding.UTF8.GetByteCount(password);
            // Appends the second digest once per 16 password bytes, with the last piece cut to the
            // remainder. A 20-byte password appends 16 bytes and then 4.
            while(length > 0)
            {
                digestInput = ArrayConcat(digestInput,
                                            pwdSaltPwdHash,
                                            length > 16 ? pwdSaltPwdHash.Length : length);
                length        -= 16;
            }

            // Rule 3 b


            var passwordBytes = Encoding.UTF8.GetBytes(password);

            length = passwordBytes.Length;
            // Walks the password's byte length bit by bit from the lowest bit. A set bit appends a
            // zero byte and a clear bit appends the first password byte. Length 5 (binary 101)
            // appends 0, the first byte, then 0. An empty password appends nothing and never reads
            // passwordBytes[0].
            while(length > 0)
            {
                digestInput = ArrayConcat(digestInput,
                                            (length & 1) == 1
                                                ? new byte[] {0}
                                                : new[] {passwordBytes[0]});
                length        >>= 1;
            }

            // Rule 4
            pwdSaltPwdHash = md5.ComputeHash(digestInput);

            // Rule 5
            var saltBytes = Encoding.UTF8.GetBytes(saltValue);
            // Each round starts a fresh input. Odd rounds begin with the password and end with the
            // digest, and even rounds do the reverse. The salt is left out when i is a multiple of
            // 3, and the middle password when i is a multiple of 7.
            for(var i = 0; i < 1000; i++)
            {
                digestInput = Array.Empty<byte>();

                digestInput = ArrayConcat(digestInput,
                                            (i & 1) == 1 ? passwordBytes : pwdSaltPwdHash);

                if(i % 3 != 0)
                {
                    digestInput = ArrayConcat(digestInput, saltBytes);
                }

                if(i % 7 != 0)
                {
                    digestInput = ArrayConcat(digestInput, passwordBytes);
                }

                digestInput = ArrayConcat(digestInput,
                                            (i & 1) != 0 ? pwdSaltPwdHash : passwordBytes);

                pwdSaltPwdHash = md5.ComputeHash(digestInput);
            }

            // Rule 6
            var passwordHash = new StringBuilder();

            // Packs the 16 digest bytes, in fixed triples, into 24-bit values written as 4
            // characters each, then the last byte as 2. Five groups give 20 characters, and the
            // last byte adds 2, making 22.
            int longBytesValue;

            // 0,1,2 
            longBytesValue = ((pwdSaltPwdHash[0] & 0xff) << 16)
                             | ((pwdSaltPwdHash[6] & 0xff) << 8)
                             | ((pwdSaltPwdHash[12] & 0xff) << 0);


            passwordHash.Append(To64(longBytesValue, 4));


            longBytesValue = ((pwdSaltPwdHash[1] & 0xff) << 16)
                             | ((pwdSaltPwdHash[7] & 0xff) << 8)
                             | ((pwdSaltPwdHash[13] & 0xff) << 0);
            passwordHash.Append(To64(longBytesValue, 4));

            longBytesValue = ((pwdSaltPwdHash[2] & 0xff) << 16)
                             | ((pwdSaltPwdHash[8] & 0xff) << 8)
                             | ((pwdSaltPwdHash[14] & 0xff) << 0);
            passwordHash.Append(To64(longBytesValue, 4));

            longBytesValue = ((pwdSaltPwdHash[3] & 0xff) << 16)
                             | ((pwdSaltPwdHash[9] & 0xff) << 8)
                             | ((pwdSaltPwdHash[15] & 0xff) << 0);
            passwordHash.Append(To64(longBytesValue, 4));

            longBytesValue = ((pwdSaltPwdHash[4] & 0xff) << 16)
                             | ((pwdSaltPwdHash[10] & 0xff) << 8)
                             | ((pwdSaltPwdHash[5] & 0xff) << 0);
            passwordHash.Append(To64(longBytesValue, 4));

            longBytesValue = (pwdSaltPwdHash[11] & 0xff) << 0;

            passwordHash.Append(To64(longBytesValue, 2));

            // The output is prefix, salt, '$' and hash: 3 + 8 + 1 + 22 = 34 characters.
            return
                string.Format("{0}{1}${2}", MD5SaltStringStart, saltValue, passwordHash);
        }
    }
}
