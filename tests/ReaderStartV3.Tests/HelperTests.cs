/*
 * Checks the hex-string extensions and the MD5-crypt password hash against fixed expected values.
 */
using System.Collections.Generic;
using ClassLibrary;
using ReaderHelperClass;
using Xunit;

namespace ReaderStartV3.Tests
{
    public class HelperTests
    {
        [Fact]
        public void HexConversionsPadOddInputAndRejectNonHex()
        {
            // An odd digit count gets a leading zero, so "ABC" is read as "0ABC"; passing true
            // reverses the byte order.
            Assert.Equal(new List<byte> { 0x0A, 0xBC }, "ABC".HexToByteList());
            Assert.Equal(new List<byte> { 0xBC, 0x0A }, "ABC".HexToByteList(true));
            // One non-hex character or a space empties the whole result, and null also gives an
            // empty list.
            Assert.Empty("12G4".HexToByteList());
            Assert.Empty(((string)null).HexToByteList(true));
            Assert.Empty("AB CD".HexToUshortList());
            // "12345" is padded to "00012345"; a count of 3 adds leading zero words up to three.
            Assert.Equal(new List<ushort> { 0x0001, 0x2345 }, "12345".HexToUshortList());
            Assert.Equal(new List<ushort> { 0x0000, 0x0000, 0xABCD }, "ABCD".HexToUshortList(3));
        }

        [Fact]
        public void LinuxPasswordHashMatchesMD5CryptWithThePaddedSalt()
        {
            // Reference values of `openssl passwd -1 -salt <salt> <password>`.
            Assert.Equal("$1$saltsalt$qjXMvbEw8oaL.CzflDtaK/", MD5SaltEncryptionClass.MD5SaltEncrypt("password", "saltsalt"));
            // A salt shorter than eight characters is padded on the left with zeros.
            Assert.Equal("$1$00000abc$MVBpVosnr297SJFaevWIS0", MD5SaltEncryptionClass.MD5SaltEncrypt("Secr3t!", "abc"));
            // a password with umlauts is hashed from its UTF-8 bytes, as Linux does at login
            Assert.Equal("$1$saltsalt$VReRfkQ8Hs1aayf/oxMkG/", MD5SaltEncryptionClass.MD5SaltEncrypt("pässwörd", "saltsalt"));
            Assert.StartsWith("$1$", MD5SaltEncryptionClass.MD5SaltEncrypt("password"));
        }
    }
}
