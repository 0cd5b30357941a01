using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Security;

namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Class defining the settings of a Snmp request.
    /// </summary>
    public class SnmpRequestSetting
    {
        #region Properties

        /// <summary>
        /// Port to use for the Snmp process.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Version of the protocol to use.
        /// </summary>
        public VersionCode VersionCode { get; set; }

        /// <summary>
        /// Community used for Snmp version 1 and 2c.
        /// </summary>
        public string Community { get; set; }

        /// <summary>
        /// Required message security level of the Snmp request.
        /// </summary>
        public Levels Levels { get; set; }

        /// <summary>
        /// SecurityName used for Snmp version 3.
        /// </summary>
        public string SecurityName { get; set; }

        /// <summary>
        /// Provider encryption of the Snmp request (used if Level > NoAuthNoPriv).
        /// </summary>
        public IPrivacyProvider PrivacyProvider { get; set; }

        /// <summary>
        /// Maximum time the request has for a response (in millisecond).
        /// </summary>
        public int Timeout_ms { get; set; }

        #endregion
    }
}
