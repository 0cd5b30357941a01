/*
 * Turns a stored DiscoverySetting into an SnmpRequestSetting. Version and security level are
 * mapped to SharpSnmpLib values, and authentication and privacy providers are built only when the
 * level includes them. The timeout is converted from seconds to milliseconds. Enum values that are
 * not recognised fall back to v2c, no security, SHA512 authentication and the plain AES privacy
 * provider.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Shared.Enums;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Security;


namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DiscoveryServices.Remote
{
    public static class SnmpRequestSettingFactory
    {
        public static SnmpRequestSetting GetSnmpRequestSetting(DiscoverySetting discoverySetting)
        {
            SnmpRequestSetting snmpRequestSetting = new SnmpRequestSetting();

            // Only the read community is copied, so callers of SnmpEngine that need another
            // community pass it themselves.
            snmpRequestSetting.Port = discoverySetting.SnmpPort;
            snmpRequestSetting.VersionCode = GetVersionCode(discoverySetting.SnmpVersion);
            snmpRequestSetting.Community = discoverySetting.SnmpReadCommunity;

            snmpRequestSetting.Levels = GetLevels(discoverySetting.SnmpSecurityLevel);
            snmpRequestSetting.SecurityName = discoverySetting.SnmpSecurityName;
            // Without the Authentication flag, the passphrase is ignored and the default provider,
            // which does no authentication, is used.
            IAuthenticationProvider authentication = ((snmpRequestSetting.Levels & Levels.Authentication) == Levels.Authentication)? GetAuthenticationProvider(discoverySetting.SnmpAuthenticationAlgorithm, discoverySetting.SnmpAuthenticationPassphrase) : DefaultAuthenticationProvider.Instance;
            // PrivacyProvider is never left null. It always wraps the authentication provider
            // chosen above, so at level None it is a DefaultPrivacyProvider around the default
            // authentication.
            snmpRequestSetting.PrivacyProvider = ((snmpRequestSetting.Levels & Levels.Privacy) == Levels.Privacy) ? GetPrivacyProvider(discoverySetting.SnmpPrivacyAlgorithm, discoverySetting.SnmpPrivacyPassphrase, authentication) : new DefaultPrivacyProvider(authentication);
            // For example, SnmpTimeout_S of 5 gives 5000 ms. Values above 2147483 seconds would
            // overflow int.
            snmpRequestSetting.Timeout_ms = discoverySetting.SnmpTimeout_S * 1000;

            return snmpRequestSetting;
        }

        /// <summary>
        /// ESnmpVersion.Version2 maps to VersionCode.V2, the v2c code, and any value that is not
        /// recognised also gets V2.
        /// </summary>
        private static VersionCode GetVersionCode(ESnmpVersion snmpVersion)
        {
            switch (snmpVersion)
            {
                case ESnmpVersion.Version1: return VersionCode.V1;
                case ESnmpVersion.Version2: return VersionCode.V2;
                case ESnmpVersion.Version3: return VersionCode.V3;
                default: return VersionCode.V2;
            }
        }

        /// <summary>
        /// Reportable is set at every level, and higher levels add their flags to it. Any value
        /// that is not recognised gets the lowest level.
        /// </summary>
        private static Levels GetLevels(ESnmpSecurityLevel snmpSecurityLevel)
        {
            switch (snmpSecurityLevel)
            {
                case ESnmpSecurityLevel.None: return Levels.Reportable;
                case ESnmpSecurityLevel.Authentication: return Levels.Authentication | Levels.Reportable;
                case ESnmpSecurityLevel.EncryptionAuthentication: return Levels.Authentication | Levels.Privacy | Levels.Reportable;
                default: return Levels.Reportable;
            }
        }

        /// <summary>
        /// Any algorithm other than SHA256 or SHA384 gets SHA512.
        /// </summary>
        private static IAuthenticationProvider GetAuthenticationProvider(ESnmpAuthenticationAlgorithm authenticationAlgorithm, string authenticationPhrase)
        {
            switch (authenticationAlgorithm)
            {
                case ESnmpAuthenticationAlgorithm.SHA256: return new SHA256AuthenticationProvider(new OctetString(authenticationPhrase));
                case ESnmpAuthenticationAlgorithm.SHA384: return new SHA384AuthenticationProvider(new OctetString(authenticationPhrase));
                default: return new SHA512AuthenticationProvider(new OctetString(authenticationPhrase));
            }
        }
        /// <summary>
        /// Any algorithm other than AES192 or AES256 gets the plain AESPrivacyProvider. Every
        /// choice is built on the given authentication provider.
        /// </summary>
        private static IPrivacyProvider GetPrivacyProvider(ESnmpPrivacyAlgorithm privacyAlgorithm, string privacyPhrase, IAuthenticationProvider authenticationProvider)
        {
            switch (privacyAlgorithm)
            {
                case ESnmpPrivacyAlgorithm.AES192: return new AES192PrivacyProvider(new OctetString(privacyPhrase), authenticationProvider);
                case ESnmpPrivacyAlgorithm.AES256: return new AES256PrivacyProvider(new OctetString(privacyPhrase), authenticationProvider);
                default: return new AESPrivacyProvider(new OctetString(privacyPhrase), authenticationProvider);
            }
        }
    }
}
