namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Crypto suite of a Gen2 V2 Authenticate command; Value is the crypto suite indicator (CSI)
    /// sent to the tag.
    /// </summary>
    public class CryptoSuiteClass
    {
        public enum CryptoSuiteEnum : byte
        {
            /// <summary>
            /// ISO/IEC 29167-10, AES-128 (TAM1, TAM2).
            /// </summary>
            AES128 = 0
        }

        public static CryptoSuiteClass AES128 { get; } = new CryptoSuiteClass(CryptoSuiteEnum.AES128);

        public CryptoSuiteEnum Value { get; }

        private CryptoSuiteClass(CryptoSuiteEnum cryptoSuite)
        {
            Value = cryptoSuite;
        }
    }
}
