// Stand-in for the reader SDK (a device), used so that the program runs without the hardware.
// The security module of the simulated reader and the host-side helpers, with real cryptography:
// keys travel wrapped as AES-CBC (PKCS7, random IV) under the wrapping key (factory value: 16 zero
// bytes), so a wrong wrapping key is noticed; key diversification is AES-CMAC(key, 01 || data);
// challenges are signed with the PEM private key (EC: ECDSA, RSA: PKCS#1 v1.5, both SHA-256) and
// checked against the public certificate the module holds (none yet: any signature is accepted).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace RRU4DotNet
{
    public partial class CRRU4
    {
        /// <summary>
        /// HSMGetChallenge stores a fresh 32-byte challenge and clears _authenticated,
        /// HSMAuthenticate consumes that challenge, and a success there allows one
        /// HSMSetPublicCertificate call, which clears _authenticated whether or not the certificate
        /// is accepted; keys given to HSMSetAESKey are unwrapped under the current _wrappingKey,
        /// kept by index in _aesKeys, and then read by HSMEncrypt and HSMDecrypt through Crypt.
        /// </summary>
        byte[] _wrappingKey = new byte[16], _challenge, _publicCertificate;
        bool _authenticated;
        readonly Dictionary<byte, byte[]> _aesKeys = [];

        public tReaderErrorCode HSMGetRandomData(uint randomDataLength) => Reply(() =>
            randomDataLength is > 0 and <= 4096 ? (Done, RandomNumberGenerator.GetBytes((int)randomDataLength)) : (OutOfRange, Array.Empty<byte>()));
        public tReaderErrorCode HSMGetChallenge() =>
            Reply(() => { (_challenge, _authenticated) = (RandomNumberGenerator.GetBytes(32), false); return (Done, (byte[])_challenge.Clone()); });

        // a challenge is good for one try
        public tReaderErrorCode HSMAuthenticate(byte[] signedChallenge) => signedChallenge == null ? WrongParameters : Flag(() =>
        {
            var challenge = _challenge;
            _challenge = null;
            _authenticated = challenge != null && (_publicCertificate == null || Verify(challenge, signedChallenge, _publicCertificate));
            return _authenticated ? Done : tResultFlag.RCP_ERR_ACCESS;
        });

        public tReaderErrorCode HSMSetPublicCertificate(byte[] publicCertificate) => publicCertificate == null ? WrongParameters : Flag(() =>
        {
            if (!_authenticated) return tResultFlag.RCP_ERR_ACCESS;
            _authenticated = false;
            try { using var key = PublicKey(publicCertificate); }
            catch (Exception e) when (e is CryptographicException or ArgumentException) { return tResultFlag.RCP_ERR_NON_SPEC; }
            _publicCertificate = [.. publicCertificate];
            return Done;
        });

        public tReaderErrorCode HSMSetWrappingKey(byte[] wrappingKey, byte[] iv, tHSMWrappingAlgorithm hsmWrappingAlgorithm) =>
            wrappingKey == null || iv == null ? WrongParameters : Flag(() => Unwrap(_wrappingKey, wrappingKey, iv) is { } key ? Set(ref _wrappingKey, key) : tResultFlag.RCP_ERR_CRC);
        public tReaderErrorCode HSMSetAESKey(byte keyIndex, byte[] aesKey, byte[] iv, tHSMWrappingAlgorithm hsmWrappingAlgorithm) =>
            aesKey == null || iv == null ? WrongParameters : Flag(() =>
            {
                if (Unwrap(_wrappingKey, aesKey, iv) is not { } key) return tResultFlag.RCP_ERR_CRC;
                _aesKeys[keyIndex] = key;
                return Done;
            });

        public tReaderErrorCode HSMEncrypt(byte keyIndex, tAESMode aesMode, byte[] plaintext, byte[] iv, byte[] diversificationData) =>
            plaintext == null ? WrongParameters : Reply(() => (Crypt(true, keyIndex, aesMode, plaintext, iv, diversificationData, out var r), r));
        public tReaderErrorCode HSMDecrypt(byte keyIndex, tAESMode aesMode, byte[] ciphertext, byte[] iv, byte[] diversificationData) =>
            ciphertext == null ? WrongParameters : Reply(() => (Crypt(false, keyIndex, aesMode, ciphertext, iv, diversificationData, out var r), r));

        // blocks of 16 bytes, no padding; with diversification data the diversified key is used
        tResultFlag Crypt(bool encrypt, byte keyIndex, tAESMode mode, byte[] data, byte[] iv, byte[] diversificationData, out byte[] result)
        {
            result = [];
            if (!_aesKeys.TryGetValue(keyIndex, out var key)) return tResultFlag.RCP_ERR_NO_DATA;
            if (data.Length == 0 || data.Length % 16 != 0 || (mode == tAESMode.tAESMode_CBC && iv?.Length != 16)) return OutOfRange;
            if (diversificationData is { Length: > 0 } && (key = Diversify(key, diversificationData)) == null) return OutOfRange;
            using var aes = Aes.Create();
            aes.Key = key;
            result = (encrypt, mode) switch
            {
                (true, tAESMode.tAESMode_CBC) => aes.EncryptCbc(data, iv, PaddingMode.None),
                (false, tAESMode.tAESMode_CBC) => aes.DecryptCbc(data, iv, PaddingMode.None),
                (true, _) => aes.EncryptEcb(data, PaddingMode.None),
                _ => aes.DecryptEcb(data, PaddingMode.None)
            };
            return Done;
        }

        #region host side
        public static tResultFlag HSMWrapAESKey(tHSMWrappingAlgorithm wrappingAlgorithm, byte keyIndex, byte[] aesKey, byte[] wrappingKey, ref byte[] wrappedAesKey, ref byte[] iv) =>
            Wrap(wrappingKey, aesKey, ref wrappedAesKey, ref iv);

        public static tResultFlag HSMWrapWrappingKey(tHSMWrappingAlgorithm wrappingAlgorithm, byte[] newWrappingKey, byte[] oldWrappingKey, ref byte[] wrappedKey, ref byte[] iv) =>
            Wrap(oldWrappingKey, newWrappingKey, ref wrappedKey, ref iv);

        public static tResultFlag HSMCalculateDiversifiedKey(tHSMDiversifyAlgorithm algorithm, byte[] masterKey, byte[] diversificationData, ref byte[] diversifiedKey)
        {
            if (masterKey?.Length != 16 || diversificationData == null || Diversify(masterKey, diversificationData) is not { } key) return OutOfRange;
            diversifiedKey = key;
            return Done;
        }

        public static tResultFlag HSMSignChallenge(byte[] challenge, byte[] privateCertificatePem, ref byte[] signedChallenge)
        {
            if (challenge == null || privateCertificatePem == null) return OutOfRange;
            try
            {
                var pem = Encoding.UTF8.GetString(privateCertificatePem);
                using AsymmetricAlgorithm key = Import<ECDsa>(pem) ?? (AsymmetricAlgorithm)Import<RSA>(pem);
                signedChallenge = key switch
                {
                    ECDsa ec => ec.SignData(challenge, HashAlgorithmName.SHA256),
                    RSA rsa => rsa.SignData(challenge, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1),
                    _ => throw new CryptographicException()
                };
                return Done;
            }
            catch (Exception e) when (e is CryptographicException or ArgumentException) { return tResultFlag.RCP_ERR_NON_SPEC; }
        }

        static T Import<T>(string pem) where T : AsymmetricAlgorithm
        {
            var key = typeof(T) == typeof(ECDsa) ? (T)(AsymmetricAlgorithm)ECDsa.Create() : (T)(AsymmetricAlgorithm)RSA.Create();
            try { key.ImportFromPem(pem); return key; }
            catch (Exception e) when (e is CryptographicException or ArgumentException) { key.Dispose(); return null; }
        }

        static AsymmetricAlgorithm PublicKey(byte[] certificate)
        {
            var pem = Encoding.UTF8.GetString(certificate);
            if (!pem.Contains("-----BEGIN CERTIFICATE-----"))
                return Import<ECDsa>(pem) ?? (AsymmetricAlgorithm)Import<RSA>(pem) ?? throw new CryptographicException("no public key");
            using var cert = X509Certificate2.CreateFromPem(pem);
            return cert.GetECDsaPublicKey() ?? (AsymmetricAlgorithm)cert.GetRSAPublicKey() ?? throw new CryptographicException("no public key");
        }

        static bool Verify(byte[] data, byte[] signature, byte[] certificate)
        {
            try
            {
                using var key = PublicKey(certificate);
                return key is ECDsa ec ? ec.VerifyData(data, signature, HashAlgorithmName.SHA256)
                    : ((RSA)key).VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (CryptographicException) { return false; }
        }

        static bool IsAesKey(byte[] key) => key?.Length is 16 or 24 or 32;

        static tResultFlag Wrap(byte[] kek, byte[] key, ref byte[] wrapped, ref byte[] iv)
        {
            if (!IsAesKey(kek) || !IsAesKey(key)) return OutOfRange;
            using var aes = Aes.Create();
            aes.Key = kek;
            iv = RandomNumberGenerator.GetBytes(16);
            wrapped = aes.EncryptCbc(key, iv, PaddingMode.PKCS7);
            return Done;
        }

        static byte[] Unwrap(byte[] kek, byte[] wrapped, byte[] iv)
        {
            if (iv.Length != 16 || wrapped.Length == 0 || wrapped.Length % 16 != 0) return null;
            using var aes = Aes.Create();
            aes.Key = kek;
            try { return aes.DecryptCbc(wrapped, iv, PaddingMode.PKCS7) is var key && IsAesKey(key) ? key : null; }
            catch (CryptographicException) { return null; }
        }

        // AES-CMAC (RFC 4493) of 01 || data, data up to 31 bytes; the key keeps its length only for AES-128
        static byte[] Diversify(byte[] key, byte[] data) => data.Length is > 0 and <= 31 && key.Length == 16 ? Cmac(key, [0x01, .. data]) : null;

        static byte[] Cmac(byte[] key, byte[] message)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            static byte[] Double(byte[] b)
            {
                var r = new byte[16];
                for (var i = 0; i < 16; i++) r[i] = (byte)(b[i] << 1 | (i < 15 ? b[i + 1] >> 7 : 0));
                if ((b[0] & 0x80) != 0) r[15] ^= 0x87;
                return r;
            }
            var k1 = Double(aes.EncryptEcb(new byte[16], PaddingMode.None));
            var blocks = Math.Max(1, (message.Length + 15) / 16);
            var complete = message.Length > 0 && message.Length % 16 == 0;
            var subkey = complete ? k1 : Double(k1);
            var x = new byte[16];
            for (var b = 0; b < blocks; b++)
            {
                for (var i = 0; i < 16; i++)
                {
                    var at = b * 16 + i;
                    x[i] ^= at < message.Length ? message[at] : at == message.Length ? (byte)0x80 : (byte)0;
                    if (b == blocks - 1) x[i] ^= subkey[i];
                }
                x = aes.EncryptEcb(x, PaddingMode.None);
            }
            return x;
        }
        #endregion
    }
}
