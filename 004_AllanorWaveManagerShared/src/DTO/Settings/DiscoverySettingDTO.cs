using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Settings
{
    /// <summary>
    /// SNMP and UDAP discovery settings. The v2 community strings and v3 credential fields coexist;
    /// SnmpVersion determines which set is meaningful.
    /// </summary>
    public class DiscoverySettingDTO
    {
        #region Constructors

        /// <summary>
        /// Needed for deserialization and object initializers, since a copy constructor is also
        /// declared.
        /// </summary>
        public DiscoverySettingDTO() { }

        /// <summary>
        /// Initializes a new instance of <see cref="DiscoverySettingDTO"/> class by copying the properties of the
        /// specified <see cref="DiscoverySettingDTO"/> object.
        /// </summary>
        /// <remarks>Only properties with matching names and compatible types are copied. Properties that
        /// do not exist on both the source and target objects are ignored.</remarks>
        /// <param name="discoverySettingDTO">An object of type <see cref="DiscoverySettingDTO"/> whose property values are copied to the new instance.
        /// Must not be <see langword="null"/>.</param>
        public DiscoverySettingDTO(DiscoverySettingDTO discoverySettingDTO)
        {
            // Reflection copy driven by the source's runtime properties, matched by name on the
            // target.
            var sourceProperties = discoverySettingDTO.GetType().GetProperties();
            foreach (var sourceProp in sourceProperties)
            {
                var targetProp = this.GetType().GetProperties().Where(p => p.Name == sourceProp.Name).FirstOrDefault();
                if (targetProp != null && targetProp.GetType().Name == sourceProp.GetType().Name)
                {
                    // Passphrase and community strings are copied by reference into the new
                    // instance.
                    targetProp.SetValue(this, sourceProp.GetValue(discoverySettingDTO));
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting unique identifier
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Timeout (seconds) of the UDAP request sent to WAVE devices (Discovery and wakeup)
        /// </summary>
        public int UdapTimeout_S { get; set; }
        /// <summary>
        /// SNMP port used for communication with the WAVE device
        /// </summary>
        public int SnmpPort { get; set; }
        /// <summary>
        /// SNMP version used for communication with the WAVE device (2 or 3)
        /// </summary>
        public ESnmpVersion SnmpVersion { get; set; }
        /// <summary>
        /// SNMPv2 read-only password
        /// </summary>
        public string? SnmpReadCommunity { get; set; }
        /// <summary>
        /// SNMPv2 read and write password
        /// </summary>
        public string? SnmpWriteCommunity { get; set; }
        /// <summary>
        /// SNMPv3 security name
        /// </summary>
        public string? SnmpSecurityName { get; set; }
        /// <summary>
        /// SNMPv3 security level for the authentication (encrypted user's password)
        /// </summary>
        public ESnmpSecurityLevel SnmpSecurityLevel { get; set; }
        /// <summary>
        /// SNMPv3 authentication algorithm for the user's password MD5 or SHA1
        /// </summary>
        public ESnmpAuthenticationAlgorithm SnmpAuthenticationAlgorithm { get; set; }
        /// <summary>
        /// SNMPv3 authentication password (read & write)
        /// </summary>
        public string? SnmpAuthenticationPassphrase { get; set; }
        /// <summary>
        /// SNMPv3 privacy algorithm for encrypting data sent to the WAVE device
        /// </summary>
        public ESnmpPrivacyAlgorithm SnmpPrivacyAlgorithm { get; set; }
        /// <summary>
        /// SNMPv3 privacy password (read & write), private key used for the chosen SNMPv3 privacy algorithm
        /// </summary>
        public string? SnmpPrivacyPassphrase { get; set; }
        /// <summary>
        /// SNMP request timeout (seconds), waiting time for an SNMP response from the WAVE device
        /// </summary>
        public int SnmpTimeout_S { get; set; }
        /// <summary>
        /// Number of SNMP request retries after timeout before returning an error
        /// </summary>
        public int SnmpRetryNumber { get; set; }

        #endregion
    }
}
