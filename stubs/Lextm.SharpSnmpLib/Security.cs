// Stand-in for Lextm.SharpSnmpLib: SNMPv3 user-based security (RFC 3414 keys, RFC 7860 HMAC-SHA-2, RFC 3826 AES-CFB).
using System.Security.Cryptography;

namespace Lextm.SharpSnmpLib.Security
{
    /// <summary>Message flags of a v3 header (msgFlags bits).</summary>
    [Flags]
    public enum Levels
    {
        None = 0,
        Authentication = 1,
        Privacy = 2,
        Reportable = 4,
    }

    public interface IAuthenticationProvider
    {
        /// <summary>Length of msgAuthenticationParameters; 0 when no authentication is done.</summary>
        int DigestLength { get; }
        /// <summary>Localized key (RFC 3414 A.2) of a passphrase for one engine.</summary>
        byte[] PasswordToKey(byte[] password, byte[] engineId);
        /// <summary>Truncated HMAC of a whole message whose authentication parameters are zeros.</summary>
        byte[] ComputeHash(byte[] message, byte[] engineId);
    }

    public sealed class DefaultAuthenticationProvider : IAuthenticationProvider
    {
        public static readonly DefaultAuthenticationProvider Instance = new DefaultAuthenticationProvider();
        private DefaultAuthenticationProvider() { }
        public int DigestLength => 0;
        public byte[] PasswordToKey(byte[] password, byte[] engineId) => Array.Empty<byte>();
        public byte[] ComputeHash(byte[] message, byte[] engineId) => Array.Empty<byte>();
    }

    /// <summary>usmHMAC*SHA* authentication of RFC 7860.</summary>
    public abstract class ShaAuthenticationProvider : IAuthenticationProvider
    {
        private readonly byte[] _password;
        private readonly Func<byte[], byte[]> _hash;
        private readonly Func<byte[], byte[], byte[]> _hmac;

        protected ShaAuthenticationProvider(OctetString phrase, int digestLength, Func<byte[], byte[]> hash, Func<byte[], byte[], byte[]> hmac)
        {
            _password = phrase.GetRaw();
            DigestLength = digestLength;
            _hash = hash;
            _hmac = hmac;
        }

        public int DigestLength { get; }

        public byte[] PasswordToKey(byte[] password, byte[] engineId)
        {
            if (password.Length == 0)
                throw new SnmpException("empty passphrase");
            // Ku: hash of the passphrase repeated over 1 MiB; Kul: H(Ku | engineID | Ku).
            var expanded = new byte[1048576];
            for (int i = 0; i < expanded.Length; i++)
                expanded[i] = password[i % password.Length];
            byte[] ku = _hash(expanded);
            return _hash(ku.Concat(engineId).Concat(ku).ToArray());
        }

        public byte[] ComputeHash(byte[] message, byte[] engineId)
        {
            return _hmac(PasswordToKey(_password, engineId), message).Take(DigestLength).ToArray();
        }
    }

    public sealed class SHA256AuthenticationProvider : ShaAuthenticationProvider
    {
        public SHA256AuthenticationProvider(OctetString phrase) : base(phrase, 24, SHA256.HashData, HMACSHA256.HashData) { }
    }

    public sealed class SHA384AuthenticationProvider : ShaAuthenticationProvider
    {
        public SHA384AuthenticationProvider(OctetString phrase) : base(phrase, 32, SHA384.HashData, HMACSHA384.HashData) { }
    }

    public sealed class SHA512AuthenticationProvider : ShaAuthenticationProvider
    {
        public SHA512AuthenticationProvider(OctetString phrase) : base(phrase, 48, SHA512.HashData, HMACSHA512.HashData) { }
    }

    public interface IPrivacyProvider
    {
        IAuthenticationProvider AuthenticationProvider { get; }
        /// <summary>Encrypts a scoped PDU; returns the cipher text and the salt (msgPrivacyParameters).</summary>
        byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] salt);
        byte[] Decrypt(byte[] cipher, byte[] engineId, int engineBoots, int engineTime, byte[] salt);
    }

    public sealed class DefaultPrivacyProvider : IPrivacyProvider
    {
        public static readonly DefaultPrivacyProvider DefaultPair = new DefaultPrivacyProvider(DefaultAuthenticationProvider.Instance);

        public DefaultPrivacyProvider(IAuthenticationProvider auth) { AuthenticationProvider = auth; }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] salt)
        {
            salt = Array.Empty<byte>();
            return scopedPdu;
        }

        public byte[] Decrypt(byte[] cipher, byte[] engineId, int engineBoots, int engineTime, byte[] salt) => cipher;
    }

    /// <summary>usmAesCfb128Protocol of RFC 3826, with 128, 192 or 256 bit keys cut from the localized key.</summary>
    public class AESPrivacyProvider : IPrivacyProvider
    {
        private static long _salt = RandomNumberGenerator.GetInt32(int.MaxValue);
        private readonly byte[] _phrase;
        private readonly int _keyBytes;

        public AESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : this(phrase, auth, 16) { }

        protected AESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth, int keyBytes)
        {
            _phrase = phrase.GetRaw();
            AuthenticationProvider = auth;
            _keyBytes = keyBytes;
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] salt)
        {
            salt = BitConverter.GetBytes(Interlocked.Increment(ref _salt));
            if (BitConverter.IsLittleEndian)
                Array.Reverse(salt);
            return Cfb(scopedPdu, engineId, engineBoots, engineTime, salt, true);
        }

        public byte[] Decrypt(byte[] cipher, byte[] engineId, int engineBoots, int engineTime, byte[] salt)
        {
            return Cfb(cipher, engineId, engineBoots, engineTime, salt, false);
        }

        private byte[] Cfb(byte[] input, byte[] engineId, int engineBoots, int engineTime, byte[] salt, bool encrypt)
        {
            byte[] key = AuthenticationProvider.PasswordToKey(_phrase, engineId);
            if (key.Length < _keyBytes)
                throw new SnmpException("localized key too short for this AES key size");
            using var aes = Aes.Create();
            aes.Key = key.Take(_keyBytes).ToArray();
            // IV: engine boots and time (big endian) followed by the 8 salt octets.
            byte[] feedback = Ber.ToBigEndian(engineBoots).Concat(Ber.ToBigEndian(engineTime)).Concat(salt).ToArray();
            var output = new byte[input.Length];
            for (int block = 0; block < input.Length; block += 16)
            {
                byte[] stream = aes.EncryptEcb(feedback, PaddingMode.None);
                int count = Math.Min(16, input.Length - block);
                for (int i = 0; i < count; i++)
                    output[block + i] = (byte)(input[block + i] ^ stream[i]);
                feedback = (encrypt ? output : input).AsSpan(block, count).ToArray();
            }
            return output;
        }
    }

    public sealed class AES192PrivacyProvider : AESPrivacyProvider
    {
        public AES192PrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(phrase, auth, 24) { }
    }

    public sealed class AES256PrivacyProvider : AESPrivacyProvider
    {
        public AES256PrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(phrase, auth, 32) { }
    }
}
