/*
 * Mutable value pair that holds an SNMP OID string and its value as text.
 */
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp
{
    public struct TableSnmp
    {
        public string Oid;
        public string Value;
    }
}
